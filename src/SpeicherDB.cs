/*
 * Persists the cash register model (Kassa, Protokoll, Beleg, Position, settings and the queue of
 * receipts awaiting a signature) in a MySQL schema named kassa, and backs it up or restores it
 * with external command-line tools. InitForFirstTime and SpeicherFuerTestsVorbereiten build
 * short-lived connections of their own, while the other database methods work on the single shared
 * connection field that Load creates and checks. Each public method opens that connection, runs
 * its commands and closes it again, and the private loaders expect it to be open already. Writes
 * that touch several rows run inside one transaction on that connection. The loaders close each
 * reader before issuing the next command, since the connection allows one open reader at a time.
 */
namespace Registrierkassa {
    using log4net;
    using MySql.Data.MySqlClient;
    using Model;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;

    /**
     * Speicherklasse für MySql-Datenbank, 
     * hier werden die Objekte der Registrierkasse gepeichert
     **/
    class SpeicherDB : SpeicherInterface, IDisposable {
        /// <summary>
        /// Logger for the failure detail in Load and the progress messages of Wiederherstellen.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("SpeicherDB");
        const string databasename = "kassa";
        const string connectionString_without_database = "server=localhost;user id=root;password=YOUR_PASSWORD;persistsecurityinfo=True;";
        /// <summary>
        /// Starts as the built-in default and is replaced in the constructor by the configured
        /// string; both the short-lived and the shared connections are built from this value.
        /// </summary>
        string connectionString = connectionString_without_database;

        /// <summary>
        /// Shared connection for every method that does not build its own. It is null until Load
        /// runs, so Load must come first or those methods fail with a NullReferenceException.
        /// Because each method opens and closes it, calls must not overlap, since opening an
        /// already open connection throws.
        /// </summary>
        MySqlConnection connection;

        /// <summary>
        /// Replaces the initializer value with the connection string from the application settings.
        /// Every statement qualifies its tables with the kassa schema, so the connection string
        /// does not need to select a default database.
        /// </summary>
        public SpeicherDB()
        {            
            connectionString = Properties.Settings.Default.RegKassaConnectionString;
        }

        /// <summary>
        /// Datenbank kassa wird gelöscht
        /// </summary>
        public void SpeicherFuerTestsVorbereiten() {
            using MySqlConnection con = new MySqlConnection(connectionString);

            //Open connection
            con.Open();

            // Removes the whole kassa schema with all its tables and data. Without IF EXISTS the
            // command throws when the schema is missing, and InitForFirstTime must run again
            // afterwards before the store can be used.
            string sql = "DROP SCHEMA `" + databasename + "`;";
            MySqlCommand cmd = new MySqlCommand(sql, con);
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            //close Connection
            con.Close();
        }

        /// <summary>
        /// Anlegen der Datenbank (1.Aufruf)
        /// </summary>
        public bool InitForFirstTime()
        {
            using MySqlConnection con = new MySqlConnection(connectionString);

            //Open connection
            con.Open();

            // Builds the schema and its six tables on a connection of its own, so it works before
            // Load has created the shared one. The order is required by the foreign keys: Kassa
            // before Protokoll, Protokoll before Beleg, Beleg before Position. CREATE SCHEMA has
            // no IF NOT EXISTS, so a second call throws on the first command. Errors propagate,
            // and true is returned only after every statement has run.
            string nl = "\r\n";
 
            MySqlCommand cmd = new MySqlCommand("CREATE SCHEMA `" + databasename + "`;", con);
            cmd.ExecuteNonQuery();
 
            // Einstellungen is a name/value store keyed by Name, so each setting name exists at
            // most once; SetSetting relies on this key for its upsert.
            cmd = new MySqlCommand("CREATE  TABLE `"+ databasename + "`.`Einstellungen` (" + nl +
            "  `Name` VARCHAR(255) NOT NULL ," + nl +
            "  `Wert` VARCHAR(255) NOT NULL ," + nl +
            "  `AngelegtAm` TIMESTAMP NOT NULL ," + nl +
            "  PRIMARY KEY (`Name`) );", con);
            cmd.ExecuteNonQuery();

            cmd = new MySqlCommand(
            "CREATE  TABLE `" + databasename + "`.`Kassa` (" + nl +
            "  `Identifikation` VARCHAR(255) NOT NULL ," + nl +
            "  `Umsatzzaehler` DECIMAL(10,2) NOT NULL ," + nl +
            "  `AngelegtAm` TIMESTAMP NOT NULL ," + nl +
            "  PRIMARY KEY (`Identifikation`) );", con);
            cmd.ExecuteNonQuery();
 
            // Each Protokoll may reference a Kassa. NO ACTION means a Kassa row that still has
            // Protokoll rows cannot be deleted or have its Identifikation changed.
            cmd = new MySqlCommand(
            "CREATE  TABLE `" + databasename + "`.`Protokoll` (" + nl +
            "  `Id` INT NOT NULL AUTO_INCREMENT ," + nl +
            "  `KassaIdentifikation` VARCHAR(255) NULL ," + nl +
            "  PRIMARY KEY (`Id`)," + nl +
            "  CONSTRAINT `KassaIdentifikation`" + nl +
            "    FOREIGN KEY (`KassaIdentifikation` )" + nl +
            "    REFERENCES `" + databasename + "`.`Kassa` (`Identifikation` )" + nl +
            "    ON DELETE NO ACTION" + nl +
            "    ON UPDATE NO ACTION);", con);
            cmd.ExecuteNonQuery();

            // Beleg is keyed by its running number alone, so the number must be unique across all
            // Protokolle, not only within one. Its Umsatzzaehler column receives the in-memory
            // Kassa total that BelegEinfuegen passes in.
            cmd = new MySqlCommand("CREATE  TABLE `" + databasename + "`.`Beleg` (" + nl +
            "  `Fortlaufendenummer` INT NOT NULL ," + nl +
            "  `Protokoll` INT NOT NULL ," + nl +
            "  `Datum` DATETIME NOT NULL ," + nl +
            "  `Umsatz`  DECIMAL(10,2) NOT NULL ," + nl +
            "  `SignaturwertUnsigniert` VARCHAR(2000) NULL ," + nl +
            "  `Signaturwert` VARCHAR(2000) NULL ," + nl +
            "  `MaschinenlesbarenCodeParagraph10` TEXT NULL ," + nl +
            "  `Bemerkung` VARCHAR(2000) NULL ," + nl +
            "  `Umsatzzaehler`  DECIMAL(10,2) NOT NULL ," + nl +
            "  PRIMARY KEY (`Fortlaufendenummer`) ," + nl +
            "  INDEX `ProtokollId_idx` (`Protokoll` ASC) ," + nl +
            "  INDEX `BelegDatum_idx` (`Datum`)," + nl +
            "  CONSTRAINT `ProtokollId`" + nl +
            "    FOREIGN KEY (`Protokoll` )" + nl +
            "    REFERENCES `" + databasename + "`.`protokoll` (`Id` )" + nl +
            "    ON DELETE NO ACTION" + nl +
            "    ON UPDATE NO ACTION);", con);
            cmd.ExecuteNonQuery();
 
            // Positions are keyed by (Id, BelegNummer), so an Id only needs to be unique within
            // one Beleg. The cascade removes or renumbers positions together with their Beleg.
            cmd = new MySqlCommand(
            "CREATE  TABLE `" + databasename + "`.`Position` (" + nl +
            "  `Id` INT NOT NULL ," + nl +
            "  `Bezeichnung` VARCHAR(255) NULL ," + nl +
            "  `PreisNetto` DECIMAL(10,2) NULL ," + nl +
            "  `Stk` DECIMAL(10,2) NULL ," + nl +
            "  `Mwst` INT NULL ," + nl +
            "  `BelegNummer` INT NOT NULL ," + nl +
            "  PRIMARY KEY (`Id`,`BelegNummer`) ," + nl +
            "  INDEX `BelegNummer_idx` (`BelegNummer` ASC) ," + nl +
            "  CONSTRAINT `BelegNummer`" + nl +
            "    FOREIGN KEY (`BelegNummer` )" + nl +
            "    REFERENCES `" + databasename + "`.`beleg` (`Fortlaufendenummer` )" + nl +
            "    ON DELETE CASCADE" + nl +
            "    ON UPDATE CASCADE);", con);
            cmd.ExecuteNonQuery();

            // The queue of receipts awaiting a signature has only an index and no foreign key, so
            // an entry is not checked against Beleg; BelegNummer is the link the queue methods
            // use.
            cmd = new MySqlCommand("CREATE TABLE `" + databasename + "`.`BelegOffeneSignatur` (" + nl +
            "  `Id` INT NOT NULL AUTO_INCREMENT ," + nl +
            "  `Datum` DATETIME NOT NULL ," + nl +
            "  `BelegNummer` INT NULL ," + nl +
            "  `Fehlermeldung` VARCHAR(2000) NOT NULL ," + nl +
            "  PRIMARY KEY (`Id`) ," + nl +
            "  INDEX `BelegOffeneSignatur_BelegNummer_idx` (`BelegNummer` ASC));", con);
            cmd.ExecuteNonQuery();

            con.Close();
            return true;
        }
        
        #region Interface Impl
        /// <summary>
        /// Only closes the shared connection; nothing is written here because every change method
        /// commits on its own. If Load never ran, connection is null, and the resulting exception
        /// is reported as SpeicherExistiertNichtFehler.
        /// </summary>
        public void Save() {
            try {
                connection.Close();
            }
             catch (Exception ){
                throw new SpeicherExistiertNichtFehler();
            }
        }

        /// <summary>
        /// Creates the shared connection and checks that the store is usable. Opening it and
        /// querying the Kassa table fails when the server or schema is missing, and any such
        /// failure is logged and turned into SpeicherExistiertNichtFehler. The connection is closed
        /// again in every case, and the instance returns itself, ready for the other methods.
        /// </summary>
        public SpeicherInterface Load() {
            connection = new MySqlConnection(connectionString);
            //Open connection
            try
            {
                connection.Open();

                MySqlCommand cmd = new MySqlCommand("SELECT * FROM `kassa`.`Kassa`;", connection);

                // The reader is never read; running the query is the existence check itself.
                cmd.ExecuteReader();                
            }
            catch (Exception e) {
                logger.Error("SpeicherExistiertNichtFehler inner Exception is " + e);
                throw new SpeicherExistiertNichtFehler();
            }
            finally {
                connection.Close();
            }
            return this;
        }
        
        /// <summary>
        /// Creates the Kassa row with a zero turnover counter. A second call with the same
        /// Identifikation violates the primary key and throws, and finally closes the connection in
        /// that case too.
        /// </summary>
        public void KassaIdentifikationFestlegen(string Identifikation) {

            MySqlCommand cmd = new MySqlCommand("INSERT INTO `kassa`.`Kassa` (\r\n" +
                    "  `Identifikation` , `Umsatzzaehler`)\r\n" +
                "VALUES (@Identifikation, 0.0);",
                connection);
            cmd.Parameters.Add(new MySqlParameter("Identifikation", Identifikation));
            connection.Open();
            try {
                cmd.ExecuteNonQuery();
            }
            finally {
                connection.Close();
            }
        }

        /// <summary>
        /// Loads the first Kassa row. Then, with the connection still open, it loads the queue of
        /// receipts awaiting a signature and the newest Protokoll without positions. The flag is
        /// handed on as ladeAlleBelege: true loads every Beleg of that Protokoll, false only the
        /// one with the highest number. Returns null when the Kassa table is empty.
        /// </summary>
        public Model.Kassa LadeKassa(bool nurletzterbeleg) {
            try {
                MySqlCommand cmd = new MySqlCommand("Select Identifikation, Umsatzzaehler from `kassa`.`Kassa`;", connection);

                connection.Open();
                MySqlDataReader reader = cmd.ExecuteReader();
                Model.Kassa kassa = null;
                if (reader.Read()) {
                    kassa = new Model.Kassa() { Identifikation = reader.GetString("Identifikation"), 
                                                    Umsatzzaehler = reader.GetDecimal("Umsatzzaehler")
                                                  };
                }
                // Closed before the helpers run, since they issue new commands on the same
                // connection.
                reader.Close();

                if (kassa != null) {
                    LadeBelegeFuerNachsignieren(kassa);
                    LadeProtokollIntern(kassa, false, nurletzterbeleg);
                }
                return kassa;
            }
            catch (System.Exception e) {
                throw e;
            }
            finally {
                connection.Close();
            }
        }

        /// <summary>
        /// Expects the connection to be open. The queue numbers are collected into a list and the
        /// reader is closed before LadeBeleg runs, because LadeBeleg opens readers of its own on
        /// the same connection. Entries reach the Kassa in order of their queue date, oldest first.
        /// </summary>
        private void LadeBelegeFuerNachsignieren(Model.Kassa kassa) {
            try {
                MySqlCommand cmd = new MySqlCommand("Select BelegNummer from `kassa`.`BelegOffeneSignatur` Order by Datum;", connection);

                MySqlDataReader reader = cmd.ExecuteReader();
                List<long> BelegNummern = new List<long>();
                while ( reader.Read()) {
                    BelegNummern.Add(reader.GetInt64("BelegNummer"));
                }
                reader.Close();

                foreach(long BelegNummer in BelegNummern) {
                    kassa.BelegFuerNachsignierung(LadeBeleg(BelegNummer));
                }                
            }
            catch (System.Exception e) {
                throw e;
            }
        }

        /// <summary>
        /// Opens the shared connection around LadeBeleg, which expects an open connection. Returns
        /// null when no Beleg has that number.
        /// </summary>
        public Beleg LadeBelegOhneProtokoll(long fortlaufendeNummer) {
            try {
                connection.Open();
                Beleg beleg = LadeBeleg(fortlaufendeNummer);
                return beleg;
            }
            catch (System.Exception e) {
                throw e;
            }
            finally {
                connection.Close();
            }
        }

        /// <summary>
        /// Reads one Beleg with its positions on a connection that is already open. The first
        /// reader is closed before the positions query, because the connection permits only one
        /// open reader. When the number is unknown, it returns null without querying positions.
        /// </summary>
        private Beleg LadeBeleg(long fortlaufendeNummer) {
            MySqlCommand cmd = new MySqlCommand("Select FortlaufendeNummer, Protokoll, Datum, Umsatz, Signaturwert, MaschinenlesbarenCodeParagraph10, Bemerkung, Umsatzzaehler, SignaturwertUnsigniert\r\n" +
                    "  FROM `kassa`.`Beleg` \r\n" +
                    "  WHERE FortlaufendeNummer=@FortlaufendeNummer\r\n" +
                    "  ORDER BY FortlaufendeNummer;", connection);
            cmd.Parameters.AddWithValue("FortlaufendeNummer", fortlaufendeNummer);
            MySqlDataReader reader = cmd.ExecuteReader();
            
            if (!reader.Read()) {
                reader.Close();
                cmd.Dispose();
                return null;
            }
            else {
                Beleg beleg = new Beleg();

                beleg.FortlaufendeNummer = reader.GetInt64("FortlaufendeNummer");
                beleg.Datum = reader.GetDateTime("Datum");
                beleg.Umsatz = reader.GetDecimal("Umsatz");
                // IsDBNull takes ordinals, which follow the SELECT list: 4 is Signaturwert, 5 the
                // code column, 6 Bemerkung and 8 SignaturwertUnsigniert. Reordering the query's
                // columns would make these checks test the wrong fields.
                beleg.Signaturwert = reader.IsDBNull(4) ? null : reader.GetString("Signaturwert");
                beleg.MaschinenlesbarenCodeParagraph10 = reader.IsDBNull(5) ? null : reader.GetString("MaschinenlesbarenCodeParagraph10");
                beleg.Bemerkung = reader.IsDBNull(6) ? null : reader.GetString("Bemerkung");
                beleg.Umsatzzaehler = reader.GetDecimal("Umsatzzaehler");
                beleg.SignaturwertUnsigniert = reader.IsDBNull(8) ? null : reader.GetString("SignaturwertUnsigniert");
                reader.Close();
                cmd.Dispose();

            MySqlCommand cmd2 = new MySqlCommand("Select Id, Bezeichnung, PreisNetto, Stk, Mwst, BelegNummer\r\n" +
                  "                  FROM `kassa`.`Position` \r\n" +
                  "                  WHERE BelegNummer=@BelegNummer\r\n" +
                  "                  ORDER BY Id;", connection);
                cmd2.Parameters.AddWithValue("BelegNummer", beleg.FortlaufendeNummer);
                MySqlDataReader reader2 = cmd2.ExecuteReader();

                // Positions arrive ordered by Id, so they are added to the Beleg in that order.
                while (reader2.Read()) {
                    beleg.AddPosition(new Model.Position(reader2.GetInt32("Id"), reader2.GetString("Bezeichnung"),
                            reader2.GetDecimal("PreisNetto"), reader2.GetDecimal("Stk"), reader2.GetInt16("Mwst")));
                }
                reader2.Close();
                cmd2.Dispose();       
                beleg.ToString();
                return beleg;
            }
        }

        /// <summary>
        /// Works like LadeKassa, but skips the signature queue, loads the positions of each Beleg
        /// and returns only the Protokoll. Returns null when no Kassa row exists.
        /// </summary>
        public Model.Protokoll LadeProtokoll(bool ladeAlleBelege) {
            try {
                MySqlCommand cmd = new MySqlCommand("Select Identifikation, Umsatzzaehler from `kassa`.`Kassa`;", connection);

                connection.Open();
                MySqlDataReader reader = cmd.ExecuteReader();
                Model.Kassa kassa = null;
                if (reader.Read()) {
                    kassa = new Model.Kassa()
                    {
                        Identifikation = reader.GetString("Identifikation"),
                        Umsatzzaehler = reader.GetDecimal("Umsatzzaehler")
                    };
                 }
                reader.Close();
                // This early return still passes through finally, so the connection is closed on
                // both paths.
                if (kassa == null)
                    return null; // noch keine Kassa, also auch kein Protokoll

                LadeProtokollIntern(kassa, true, ladeAlleBelege);
                return kassa.Protokoll;
            }
            catch (System.Exception e) {
                throw e;
            }
            finally {
                connection.Close();
            }
        }

        /// <summary>
        /// Only the first row of the descending query is used, so the Kassa gets the Protokoll with
        /// the highest Id. If a Protokoll was found, Belege are read for that Protokoll alone:
        /// either all of them in ascending number order, or just the one with the highest number.
        /// </summary>
        private void LadeProtokollIntern(Model.Kassa kassa, bool ladePositionen, bool ladeAlleBelege) {
            MySqlCommand cmd = new MySqlCommand("Select Id, KassaIdentifikation from `kassa`.`Protokoll` \r\n" +
                    "WHERE KassaIdentifikation=@KassaIdentifikation \r\n" +
                    "ORDER BY Id DESC;", connection);
            cmd.Parameters.AddWithValue("KassaIdentifikation", kassa.Identifikation);
            
            MySqlDataReader reader = cmd.ExecuteReader();

            // Example: Protokoll rows with Id 1, 2 and 3 for this Kassa yield Protokoll 3.
            if (reader.Read()) {
                Model.Protokoll protokoll = new Model.Protokoll(kassa);
                protokoll.Id = reader.GetInt16("Id");
                protokoll.KassaIdentifikation = reader.GetString("KassaIdentifikation");
                kassa.Protokoll = protokoll;
            }
            reader.Close();
            cmd.Dispose();

            if (kassa.Protokoll != null) {
                string sql;
                if (ladeAlleBelege) {
                    sql = "Select FortlaufendeNummer, Protokoll, Datum, Umsatz, Signaturwert, MaschinenlesbarenCodeParagraph10, Bemerkung, Umsatzzaehler, SignaturwertUnsigniert\r\n" +
                          "                          FROM `kassa`.`Beleg` \r\n" +
                          "                          WHERE Protokoll=@ProtokollId\r\n" +
                          "                          ORDER BY FortlaufendeNummer;";
                } else {
                    // DESC with limit 1 keeps only the latest receipt; of Belege 40, 41 and 42,
                    // only 42 is loaded.
                    sql = "Select FortlaufendeNummer, Protokoll, Datum, Umsatz, Signaturwert, MaschinenlesbarenCodeParagraph10, Bemerkung, Umsatzzaehler, SignaturwertUnsigniert\r\n" +
                              "                              FROM `kassa`.`Beleg` \r\n" +
                              "                              WHERE Protokoll=@ProtokollId\r\n" +
                              "                              ORDER BY FortlaufendeNummer DESC limit 1;";
                }
                cmd = new MySqlCommand(sql, connection);
                cmd.Parameters.AddWithValue("ProtokollId", kassa.Protokoll.Id);
                LadeBelegIntern(cmd, ladePositionen, kassa.Protokoll);
            }
        }

        /// <summary>
        /// Consumes cmd and disposes it when done. All Belege are read and the reader closed first,
        /// and only then are positions queried per Beleg, since a second reader cannot open while
        /// the first is active. With ladePositionen false, the Belege stay without positions.
        /// </summary>
        private void LadeBelegIntern(MySqlCommand cmd, bool ladePositionen, Model.Protokoll protokoll) {
            MySqlDataReader reader = cmd.ExecuteReader();

            while (reader.Read()) {
                Model.Beleg beleg = new Model.Beleg();
                beleg.FortlaufendeNummer = reader.GetInt64("FortlaufendeNummer");
                beleg.Datum = reader.GetDateTime("Datum");
                beleg.Umsatz = reader.GetDecimal("Umsatz");
                beleg.Signaturwert = reader.IsDBNull(4) ? null : reader.GetString("Signaturwert");
                beleg.MaschinenlesbarenCodeParagraph10 = reader.IsDBNull(5) ? null : reader.GetString("MaschinenlesbarenCodeParagraph10");
                beleg.Bemerkung = reader.IsDBNull(6) ? null : reader.GetString("Bemerkung");
                beleg.Umsatzzaehler = reader.GetDecimal("Umsatzzaehler");
                beleg.SignaturwertUnsigniert = reader.IsDBNull(8) ? null : reader.GetString("SignaturwertUnsigniert");

                protokoll.AddBeleg(beleg);
            }
            reader.Close();
            cmd.Dispose();


            // Issues one positions query per loaded Beleg, so a Protokoll with 500 Belege costs
            // 500 extra queries.
            if (ladePositionen) {
                foreach (Model.Beleg beleg in protokoll.GetBelege())
                {
                    MySqlCommand cmd2 = new MySqlCommand("Select Id, Bezeichnung, PreisNetto, Stk, Mwst, BelegNummer\r\n" +
                          "                  FROM `kassa`.`Position` \r\n" +
                          "                  WHERE BelegNummer=@BelegNummer\r\n" +
                          "                  ORDER BY Id;", connection);
                    cmd2.Parameters.AddWithValue("BelegNummer", beleg.FortlaufendeNummer);
                    MySqlDataReader reader2 = cmd2.ExecuteReader();

                    while (reader2.Read())
                    {
                        beleg.AddPosition(new Model.Position(reader2.GetInt32("Id"), reader2.GetString("Bezeichnung"),
                                reader2.GetDecimal("PreisNetto"), reader2.GetDecimal("Stk"), reader2.GetInt16("Mwst")));
                    }
                    reader2.Close();
                    cmd2.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts the setting or, when the name already exists, overwrites only its value, so
        /// repeated calls keep one row per name.
        /// </summary>
        public void SetSetting(string settingName, string settingWert) {
            MySqlCommand cmd = new MySqlCommand("INSERT INTO `kassa`.`Einstellungen` (Name, Wert) VALUES (@Name,@Wert)\r\n" +
                "  ON DUPLICATE KEY UPDATE Wert=@Wert;", connection);
            cmd.Parameters.Add(new MySqlParameter("Name", settingName));
            cmd.Parameters.Add(new MySqlParameter("Wert", settingWert));
            connection.Open();
            cmd.ExecuteNonQuery();
            connection.Close();
        }

        /// <summary>
        /// Deleting a name that is absent changes nothing and raises no error.
        /// </summary>
        public void RemoveSetting(string settingName) {
            MySqlCommand cmd = new MySqlCommand("DELETE FROM `kassa`.`Einstellungen` WHERE Name = @Name", connection);
            cmd.Parameters.Add(new MySqlParameter("Name", settingName));
            connection.Open();
            cmd.ExecuteNonQuery();
            connection.Close();
        }


        /// <summary>
        /// Returns the stored value, or null when no row has that name. finally closes the
        /// connection whether or not the query succeeds.
        /// </summary>
        public string GetSetting(string settingName) {
            string value = null;
            try {
                MySqlCommand cmd = new MySqlCommand("Select Wert  from `kassa`.`Einstellungen` WHERE Name=@Name;", connection);
                cmd.Parameters.Add(new MySqlParameter("Name", settingName));

                connection.Open();
                MySqlDataReader reader = cmd.ExecuteReader();
                if (reader.Read()) {
                    value = reader.GetString("Wert");
                }
            }
            catch (Exception ) {
                throw;
            }
            finally {
                connection.Close();
            }
            return value;
        }

        /// <summary>
        /// Stores a Beleg and its positions, adds the Beleg's Umsatz to the Kassa counter in the
        /// database and verifies the result, all in one transaction, so everything is either
        /// committed or rolled back together. The caller must already have raised
        /// kassa.Umsatzzaehler by the Beleg's Umsatz. That in-memory value is written into the
        /// Beleg row and compared with the database total afterwards.
        /// </summary>
        public void BelegEinfuegen(Model.Kassa kassa, Model.Protokoll protokoll, Model.Beleg beleg) {
            MySqlCommand cmd = null;
            try {
                connection.Open();
                cmd = new MySqlCommand("Insert into `kassa`.Beleg (Fortlaufendenummer, Protokoll, Datum, Umsatz, Signaturwert, MaschinenlesbarenCodeParagraph10, Bemerkung, Umsatzzaehler, SignaturwertUnsigniert) \r\n" +
                    "Values(@Fortlaufendenummer, @Protokoll, @Datum, @Umsatz, @Signaturwert, @MaschinenlesbarenCodeParagraph10, @Bemerkung, @Umsatzzaehler, @SignaturwertUnsigniert);", connection);
                cmd.Parameters.Add(new MySqlParameter("Fortlaufendenummer", beleg.FortlaufendeNummer));
                cmd.Parameters.Add(new MySqlParameter("Protokoll", protokoll.Id));
                cmd.Parameters.Add(new MySqlParameter("Datum", beleg.Datum));
                cmd.Parameters.Add(new MySqlParameter("Umsatz", beleg.Umsatz));
                cmd.Parameters.Add(new MySqlParameter("Signaturwert", beleg.Signaturwert));
                cmd.Parameters.Add(new MySqlParameter("MaschinenlesbarenCodeParagraph10", beleg.MaschinenlesbarenCodeParagraph10));
                cmd.Parameters.Add(new MySqlParameter("Bemerkung", beleg.Bemerkung));
                cmd.Parameters.Add(new MySqlParameter("Umsatzzaehler", kassa.Umsatzzaehler));
                cmd.Parameters.Add(new MySqlParameter("SignaturwertUnsigniert", beleg.SignaturwertUnsigniert));
                // The transaction begins after the parameters are set and before the first
                // statement. The position, update and check commands below join it through
                // cmd.Transaction.
                cmd.Transaction = connection.BeginTransaction();
                cmd.ExecuteNonQuery();

                foreach (Model.Position pos in beleg.GetPositionen()) {
                    MySqlCommand cmdp = new MySqlCommand("Insert into `kassa`.Position (Id, Bezeichnung, PreisNetto, Stk, Mwst, Belegnummer) \r\n" +
                        "Values(@Id, @Bezeichnung, @PreisNetto, @Stk, @Mwst, @Belegnummer);", connection);
                    cmdp.Parameters.Add(new MySqlParameter("Id", pos.Id));
                    cmdp.Parameters.Add(new MySqlParameter("Bezeichnung", pos.Bezeichnung));
                    cmdp.Parameters.Add(new MySqlParameter("PreisNetto", pos.PreisNetto));
                    cmdp.Parameters.Add(new MySqlParameter("Stk", pos.Stk));
                    cmdp.Parameters.Add(new MySqlParameter("Mwst", pos.Mwst));
                    cmdp.Parameters.Add(new MySqlParameter("Belegnummer", beleg.FortlaufendeNummer));
                    cmdp.Transaction = cmd.Transaction;
                    cmdp.ExecuteNonQuery();
                }

                // The increment is done in SQL instead of writing the in-memory value, so the
                // check below can catch any difference between the database and memory.
                MySqlCommand cmd2 = new MySqlCommand("Update `kassa`.Kassa set Umsatzzaehler=Umsatzzaehler+@UmsatzzaehlerBeleg \r\n" +
                    "WHERE Identifikation=@Identifikation;", connection);
                cmd2.Parameters.Add(new MySqlParameter("UmsatzzaehlerBeleg", beleg.Umsatz));
                cmd2.Parameters.Add(new MySqlParameter("Identifikation", kassa.Identifikation));
                cmd2.Transaction = cmd.Transaction;
                cmd2.ExecuteNonQuery();

                MySqlCommand cmd3 = new MySqlCommand("Select  Umsatzzaehler FROM  `kassa`.Kassa\r\n" +
                   "            WHERE Identifikation=@Identifikation;", connection);
                cmd3.Parameters.Add(new MySqlParameter("Identifikation", kassa.Identifikation));
                cmd3.Transaction = cmd.Transaction;
                using MySqlDataReader reader = cmd3.ExecuteReader(); // closed before the Rollback below
                if (reader.Read()) {
                    decimal umsatzzählerDb = reader.GetDecimal(0);
                    // Example: a database counter of 100.00 plus a Beleg of 12.50 gives 112.50
                    // after the update. With kassa.Umsatzzaehler at 112.50 the difference is 0 and
                    // the commit follows. Had the caller left it at 100.00, the difference of
                    // 12.50 would reach the 0.01 tolerance, and the exception would roll
                    // everything back.
                    if ( Math.Abs(umsatzzählerDb - kassa.Umsatzzaehler) >= 0.01m) {
                        throw new Exception(string.Format("Umsatzzähler Prüfabfrage liefert einen Fehler. DB Wert {0}, Soll {1}. \r\n" +
              "              Kontaktieren Sie bitte den Programmhersteller.", umsatzzählerDb, kassa.Umsatzzaehler)
                          );
                    }
                }
                else {
                    throw new Exception(@"Umsatzzähler Prüfabfrage konnte nicht ausgeführt werden. Kontaktieren Sie bitte den Programmhersteller." );
                }
                // The reader must be closed before Commit, because the connection runs nothing
                // else while a reader is open.
                reader.Close();

              cmd.Transaction.Commit();
                cmd3.Dispose();
                cmd2.Dispose();
                cmd.Dispose();
            }
            catch (Exception e) {
                if (cmd != null) {
                    // Undoes the Beleg, its positions and the counter update before the exception
                    // is passed on.
                    cmd.Transaction.Rollback();
                }
                throw e;            
            }
            finally {
                connection.Close();
            }
        }

        /// <summary>
        /// Inserts a Protokoll row with the Id taken from the caller's object, so the caller
        /// decides the Id, not the auto-increment. A duplicate Id throws, and the transaction is
        /// rolled back.
        /// </summary>
        public void ProtokollEinfuegen(Model.Kassa kassa, Model.Protokoll protokoll) {
            MySqlCommand cmd = null;
            try {
                connection.Open();
                cmd = new MySqlCommand("Insert into `kassa`.Protokoll (Id, KassaIdentifikation) \r\n" +
                    "Values(@Id, @KassaIdentifikation);", connection);
                cmd.Parameters.Add(new MySqlParameter("Id", protokoll.Id));
                cmd.Parameters.Add(new MySqlParameter("KassaIdentifikation", kassa.Identifikation));
                cmd.Transaction = connection.BeginTransaction();
                cmd.ExecuteNonQuery();
                cmd.Transaction.Commit();
                connection.Close();
            }
            catch (Exception e) {
                if (cmd != null) {
                    cmd.Transaction.Rollback();
                }
                throw e;
            }
            finally {
                connection.Close();
            }
        }

        /// <summary>
        /// Queues a Beleg for later signing, stamped with the current local time, which
        /// LadeBelegeFuerNachsignieren uses to order the queue. fehlermeldung must not be null,
        /// since its Length is read.
        /// </summary>
        public void BelegFuerNachsignierungEinfuegen(Model.Beleg beleg, string fehlermeldung) {
            MySqlCommand cmd = null;
            try {
                connection.Open();
                cmd = new MySqlCommand("Insert into `kassa`.BelegOffeneSignatur (BelegNummer, Datum, Fehlermeldung) \r\n" +
                    "Values(@BelegNummer, @Datum, @Fehlermeldung);", connection);
                cmd.Parameters.Add(new MySqlParameter("BelegNummer", beleg.FortlaufendeNummer));
                cmd.Parameters.Add(new MySqlParameter("Datum", DateTime.Now));
                // Example: a 2500-character message is stored as its first 2000 characters, and a
                // shorter one is stored unchanged.
                cmd.Parameters.Add(new MySqlParameter("Fehlermeldung", fehlermeldung.Length > 2000 ? fehlermeldung.Substring(0, 2000) : fehlermeldung)); // Spalte VARCHAR(2000)
                cmd.Transaction = connection.BeginTransaction();
                cmd.ExecuteNonQuery();
                cmd.Transaction.Commit();
            }
            catch (Exception e) {
                if (cmd != null) {
                    cmd.Transaction.Rollback();
                }
                throw e;
            }
            finally {
                connection.Close();
            }
        }

        /// <summary>
        /// Takes a Beleg off the signature queue and stores its new Signaturwert, code and unsigned
        /// value on the Beleg row in the same transaction. Either the queue entry disappears and
        /// the signature is saved, or neither happens.
        /// </summary>
        public void BelegFuerNachsignierungEntfernen(Model.Beleg beleg) {
            MySqlCommand cmd = null;
            try {
                connection.Open();
                cmd = new MySqlCommand("DELETE FROM `kassa`.BelegOffeneSignatur WHERE BelegNummer = @BelegNummer;", connection);
                cmd.Parameters.Add(new MySqlParameter("BelegNummer", beleg.FortlaufendeNummer));


                // The delete removes every queue entry with this number, so a Beleg queued twice
                // leaves the queue completely.
                cmd.Transaction = connection.BeginTransaction();
                MySqlCommand cmdUpdate = new MySqlCommand("Update `kassa`.Beleg Set Signaturwert=@Signaturwert, \r\n" +
                    "         MaschinenlesbarenCodeParagraph10=@MaschinenlesbarenCodeParagraph10, \r\n" +
                    "         SignaturwertUnsigniert=@SignaturwertUnsigniert\r\n" +
                    "   WHERE FortlaufendeNummer = @FortlaufendeNummer;", connection);
                cmdUpdate.Parameters.Add(new MySqlParameter("Signaturwert", beleg.Signaturwert));
                cmdUpdate.Parameters.Add(new MySqlParameter("MaschinenlesbarenCodeParagraph10", beleg.MaschinenlesbarenCodeParagraph10));
                cmdUpdate.Parameters.Add(new MySqlParameter("SignaturwertUnsigniert", beleg.SignaturwertUnsigniert));
                cmdUpdate.Parameters.Add(new MySqlParameter("FortlaufendeNummer", beleg.FortlaufendeNummer));
                cmdUpdate.Transaction = cmd.Transaction;
                cmd.ExecuteNonQuery();
                cmdUpdate.ExecuteNonQuery();
                cmd.ExecuteNonQuery();

                cmd.Transaction.Commit();
            }
             catch (Exception e) {
                if (cmd != null) {
                    cmd.Transaction.Rollback();
                }
                throw e;            
            }
            finally {
                connection.Close();
            }
        }


        /// <summary>
        /// Disposes the shared connection if Load ever created it; the setup methods dispose their
        /// own connections through their using declarations.
        /// </summary>
        public void Dispose() {
            connection?.Dispose();
        }
        #endregion

      /// <summary>
      /// Stored as an ordinary setting. GetAES256Passwort reads it under the same key string, so
      /// both strings must stay identical or the stored value can no longer be found.
      /// </summary>
      public void AES256PasswortFestlegen(string pass) {
            SetSetting("AES265Passwort", pass);
        }

        public string GetAES256Passwort() {
            return GetSetting("AES265Passwort");
        }

        /// <summary>
        /// Runs the configured dump program with the configured options and writes its standard
        /// output into filename line by line. Output is read to the end before WaitForExit, so the
        /// child cannot block on a full output pipe. Returns true only for exit code 0, and the
        /// file is written even when the program fails.
        /// </summary>
        public bool Sichern(string filename) {
            using StreamWriter sw = new StreamWriter(filename); // opened first: a path that can't be written starts no dump
            using Process pr = new Process {
                StartInfo = new ProcessStartInfo {
                    FileName = Properties.Settings.Default.SichernExe,
                    Arguments = Properties.Settings.Default.SichernOptionen,
                    UseShellExecute = false, //if true then string Command must include path to executable 
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            pr.Start();
            while (!pr.StandardOutput.EndOfStream) {
                string line = pr.StandardOutput.ReadLine();
                sw.WriteLine(line);
            }
            sw.Close();

            pr.WaitForExit();
            return pr.ExitCode == 0;
        }

        /// <summary>
        /// Restores from a directory that holds two dump files. It drops and recreates the second
        /// database named here and imports its dump, then imports kassa.sql into the kassa schema.
        /// Only after both imports succeed is the current data directory moved aside and pfad moved
        /// into its place, so a failed import, which throws, leaves the directories untouched.
        /// RunSql uses the shared connection, so Load must have run.
        /// </summary>
        public bool Wiederherstellen(string pfad) {
            logger.Info("Start Wiederherstellen");
            RunSql("DROP DATABASE IF EXISTS intrasell_daten_2 ");
            RunSql("CREATE DATABASE intrasell_daten_2 ");
            logger.Info("Datenbank intrasell_daten_2 erstellt");

            SQLImport(Path.Combine(pfad, "intrasell_daten_2.sql"), "intrasell_daten_2");
            logger.Info("intrasell_daten_2.sql importiert");

            SQLImport(Path.Combine(pfad, "kassa.sql"), databasename);
            logger.Info("kassa.sql importiert");

            // Finds a free name for the old data directory: if X_Replaced exists, X_Replaced_ is
            // tried next, then X_Replaced__, and so on.
            string ersetztPfad = IntraSell_DLL.ClassSettings.GetDataPath() + "_Replaced";
            while (Directory.Exists(ersetztPfad)) {
                ersetztPfad += "_";
            }
            string zielPfad = IntraSell_DLL.ClassSettings.GetDataPath();
            // After these two moves pfad no longer exists, and the restored files sit at the data
            // path.
            Directory.Move(zielPfad, ersetztPfad);
            Directory.Move(pfad, zielPfad);

            logger.Info("Pfad " + pfad + " wurde wieder als " + zielPfad + " umbennant. Sie können intraSell jetzt starten."); 
            logger.Info("End Wiederherstellen");
            return true;
        }
        #region SQlInterface

        /// <summary>
        /// Runs one statement on the shared connection and returns the first column of the first
        /// row, or null when the result is empty.
        /// </summary>
        private object ExecuteScalar(string sql) {
            MySqlCommand cmd = new MySqlCommand(sql, connection);
            connection.Open();
            object retVal = cmd.ExecuteScalar();
            connection.Close();
            return retVal;
        }

        /// <summary>
        /// Runs one statement on the shared connection. finally closes it even when the statement
        /// fails, so a later Open does not meet an already open connection.
        /// </summary>
        private void RunSql(string sql) {
            MySqlCommand cmd = new MySqlCommand(sql, connection);
            connection.Open();
            try {
                cmd.ExecuteNonQuery();
            }
            finally {
                connection.Close();
            }
        }

        /// <summary>
        /// Feeds a dump file to the command-line client as standard input. The client path is the
        /// configured dump program path with mysqldump.exe replaced by mysql.exe. The options have
        /// every occurrence of kassa replaced by the target database, so with datenbank equal to
        /// kassa they stay as configured.
        /// </summary>
        private void SQLImport(string dateiname, string datenbank) {
            using StreamReader sr = new StreamReader(dateiname); // opened first: a missing dump starts no import
            using Process pr = new Process {
                StartInfo = new ProcessStartInfo {
                    FileName = Properties.Settings.Default.SichernExe.Replace("mysqldump.exe", "mysql.exe"),
                    Arguments = Properties.Settings.Default.SichernOptionen.Replace(databasename, datenbank),
                    UseShellExecute = false, //if true then string Command must include path to executable 
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };

            pr.Start();

            while (!sr.EndOfStream) {
                string line = sr.ReadLine();
                pr.StandardInput.WriteLine(line);
            }
            sr.Close();

            // Closing standard input signals the end of input; without it the client keeps waiting
            // for more statements and WaitForExit never returns.
            pr.StandardInput.Close();
            pr.WaitForExit();
            // A non-zero exit code becomes a RegistrierKasseFehler naming the file, which stops
            // Wiederherstellen before any directory is moved.
            if (pr.ExitCode != 0)
                throw new RegistrierKasseFehler(String.Format("Der Import von {0} ist fehlgeschlagen.", dateiname));
         }


        #endregion
    }
}
