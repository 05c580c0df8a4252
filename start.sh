#!/usr/bin/env bash
# Starts RaldeLia.exe under Mono with the stand-ins of stubs/ beside it: ./start.sh [debug]
# Builds what is missing into build/. Alerts come from the file that PELNEVAN_INBOX names.
set -e
cd "$(dirname "$0")"
dotnet build src/RaldeLia.csproj -o build -v q -nologo
dotnet build stubs/mono-webkit/mono-webkit.csproj -o build -v q -nologo
make -s -C stubs OUT=../build
cd build
export MONO_TRACE_LISTENER=Console.Out MONO_BROWSER_ENGINE=webkit
export PELNEVAN_INBOX="${PELNEVAN_INBOX:-$PWD/inbox.txt}"
if [ -z "$DISPLAY" ]; then
  exec xvfb-run -a mono RaldeLia.exe "$@"
fi
exec mono RaldeLia.exe "$@"
