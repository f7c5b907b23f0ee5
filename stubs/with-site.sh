#!/usr/bin/env bash
# Runs a command beside the stand-ins for the hosts these machines lack: serves stubs/site,
# the vendor's site, on 127.0.0.1:8765 (its process id in SITE_PID) and puts stubs/bin, where
# the stand-in msiexec.exe is built, first on PATH.
cd "$(dirname "$0")/.." || exit 1
dotnet build stubs/msiexec -v q -nologo && chmod +x stubs/bin/msiexec.exe || exit 1
python3 -m http.server --bind 127.0.0.1 --directory stubs/site 8765 > /dev/null 2>&1 &
export SITE_PID=$!
trap 'kill $SITE_PID' EXIT
sleep 1
PATH="$PWD/stubs/bin:$PATH" "$@"
