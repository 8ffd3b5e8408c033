#!/usr/bin/env bash
# Installs what is needed, starts MariaDB with this machine's host settings (scripts/setup.sh),
# builds the register, the signing server and the stand-ins, and runs the tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/setup.sh
bash scripts/build.sh
export LANG=de_AT.UTF-8 DOTNET_CLI_UI_LANGUAGE=en
mkdir -p out
set +e
xvfb-run -a -s "-screen 0 1024x800x24" dotnet test tests/Registrierkassa.Tests --no-build 2>&1 | tee out/test.log
rc=${PIPESTATUS[0]}
set -e
zeile=$(grep -E "(Passed|Failed)! +- Failed: +[0-9]+, Passed: +[0-9]+" out/test.log | tail -1)
passed=$(echo "$zeile" | sed -E 's/.*Passed: +([0-9]+).*/\1/')
failed=$(echo "$zeile" | sed -E 's/.*Failed: +([0-9]+), Passed.*/\1/')
echo "${passed:-0} passed, ${failed:-0} failed"
exit $rc
