#!/usr/bin/env bash
# Starts the register's window as its users run it: working directory = the program's folder,
# Austrian culture, the host's data folder from INTRASELL_NET; under Xvfb where there is no display.
# With --server it starts the signing server (Signierserver.exe) instead.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/build.sh >/dev/null
export LANG=de_AT.UTF-8 INTRASELL_NET=${INTRASELL_NET:-$HOME/IntraSell_Net}
export PATH="$(pwd)/stubs/RegKP/bin/Debug/net48:$PATH"
cd src/bin/Debug/net48
if [ "${1:-}" = "--server" ]; then exec mono Signierserver.exe; fi
if [ -z "${DISPLAY:-}" ]; then exec xvfb-run -a -s "-screen 0 1024x800x24" mono Registrierkassa.exe; fi
exec mono Registrierkassa.exe
