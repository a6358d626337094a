#!/usr/bin/env bash
# Builds the updater and the stand-in main program into run/ (the installation folder),
# serves stubs/server on 127.0.0.1:8765 and runs the updater there.
set -e
cd "$(dirname "$0")"
dotnet build src -o run -v q -nologo
dotnet build stubs/MainProgram -o run -v q -nologo
[ -f run/start.ini ] || cp stubs/start.ini run/
python3 -m http.server 8765 --bind 127.0.0.1 --directory stubs/server &
server=$!
trap 'kill $server' EXIT
sleep 1
cd run
MONO_IOMAP=all mono AutoUpdater.exe "$@"
