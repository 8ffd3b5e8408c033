#!/usr/bin/env bash
# Installs what the register needs on Debian, starts MariaDB with the server options the given SQL
# was written for, lays this machine's host settings (the stand-in IntraSell_DLL reads them) and,
# standing in for the host, current dumps of its databases.
set -euo pipefail
cd "$(dirname "$0")/.."
ROOT=$(pwd)
DATA=${INTRASELL_NET:-$HOME/IntraSell_Net}
DBUSER=regkasse
DBPASS=geheim2026

PAKETE="mono-devel libgdiplus xvfb xauth mariadb-server openssl imagemagick"
if ! dpkg -s $PAKETE >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $PAKETE >/dev/null
fi

# MySQL on Windows: case-insensitive table names; a TIMESTAMP NOT NULL column gets its default.
cat > /etc/mysql/mariadb.conf.d/99-registrierkassa.cnf <<CNF
[mysqld]
lower_case_table_names=1
explicit_defaults_for_timestamp=OFF
CNF
if ! mariadb-admin ping >/dev/null 2>&1; then
  service mariadb start >/dev/null
elif [ "$(mariadb -N -e 'SELECT @@lower_case_table_names')" != 1 ]; then
  service mariadb restart >/dev/null  # started by the package before the options were laid
fi
mariadb <<SQL
CREATE USER IF NOT EXISTS '$DBUSER'@'localhost' IDENTIFIED BY '$DBPASS';
CREATE USER IF NOT EXISTS '$DBUSER'@'127.0.0.1' IDENTIFIED BY '$DBPASS';
GRANT ALL PRIVILEGES ON *.* TO '$DBUSER'@'localhost';
GRANT ALL PRIVILEGES ON *.* TO '$DBUSER'@'127.0.0.1';
CREATE DATABASE IF NOT EXISTS intrasell_daten_2;
CREATE TABLE IF NOT EXISTS intrasell_daten_2.artikel (nr INT PRIMARY KEY, bezeichnung VARCHAR(255));
INSERT IGNORE INTO intrasell_daten_2.artikel VALUES (1, 'Kaffee'), (2, 'Kuchen');
SQL

chmod +x stubs/mysqldump.exe stubs/mysql.exe
mkdir -p "$DATA"
# Kept once laid for this checkout (the Konfiguration screen writes it back); laid anew for another.
if ! grep -qxF "SichernExe=$ROOT/stubs/mysqldump.exe" "$DATA/settings.txt" 2>/dev/null; then
cat > "$DATA/settings.txt" <<SET
RegKassaConnectionString=server=127.0.0.1;user id=$DBUSER;password=$DBPASS;persistsecurityinfo=True;SslMode=None;
SichernExe=$ROOT/stubs/mysqldump.exe
SichernOptionen=--user=$DBUSER --password=$DBPASS kassa
Zertifikatdienst=${ZERTIFIKATDIENST:-ZertifikatdienstSecureCard}
QRSize=1x
ZertifikatdienstServerName=localhost
ZertifikatdienstServerAutoStart=False
ZertifikatAnbieterUrl=http://127.0.0.1:8089/RegistrierkasseMobile/v1/test/Sign
SET
fi
# The host keeps current dumps of its database and of the register's in its data folder, which
# "Sicherung erstellen" zips and "Wiederherstellen" imports: run this script before a backup.
stubs/mysqldump.exe --user=$DBUSER --password=$DBPASS intrasell_daten_2 > "$DATA/intrasell_daten_2.sql"
if mariadb -e 'USE kassa' 2>/dev/null; then
  stubs/mysqldump.exe --user=$DBUSER --password=$DBPASS kassa > "$DATA/kassa.sql"
fi

bash stubs/SecureCard/karte.sh
echo "MariaDB läuft, Hosteinstellungen in $DATA/settings.txt"
