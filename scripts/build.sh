#!/usr/bin/env bash
# Builds the register (Registrierkassa.exe), the signing server (Signierserver.exe, the same project
# with SynchronousSocketServer.Main as its start), the stand-ins in stubs/ and the tests.
set -euo pipefail
cd "$(dirname "$0")/.."
for projekt in src/Registrierkassa.csproj stubs/RegKP stubs/OnlineSignatur tests/Registrierkassa.Tests; do
  dotnet build "$projekt" -nologo -v q
done
dotnet build src/Registrierkassa.csproj -nologo -v q -p:Signierserver=true
chmod +x stubs/RegKP/bin/Debug/net48/RegKP.exe
