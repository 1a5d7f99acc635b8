#!/usr/bin/env bash
# Starts MivoDor as its users do, here on Mono with the stand-ins of stubs/ (see README):
# builds if needed, installs the add-in's data into Documents/MivoDor ($HOME/MivoDor), starts the
# beam prescription service stand-in on 127.0.0.1, then the Revit stand-in on a model.
# Usage: ./start.sh [model.rvt] [RevitHost options...]   (no model: a copy of the sample model)
set -eu
here=$(cd "$(dirname "$0")" && pwd)
bin=bin/Debug
if [ ! -f "$here/src/$bin/MivoDor.dll" ] || [ ! -f "$here/stubs/RevitHost/$bin/RevitHost.exe" ] || [ ! -f "$here/stubs/BeamService/$bin/BeamService.exe" ]; then
    dotnet build "$here/MivoDor.slnx" -nologo -v q -clp:ErrorsOnly
fi
docs="$HOME/MivoDor"
mkdir -p "$docs"
[ -f "$docs/MivoDor_SP.txt" ] || cp "$here/src/MivoDor_SP.txt" "$docs/"
cp -rn "$here/stubs/data/MivoDor/." "$docs/"
model="${1:-}"
if [ -z "$model" ]; then
    model="$docs/Exemple.rvt"
    [ -f "$model" ] || cp "$here/stubs/data/Sample.rvt" "$model"
else
    shift
fi
log=$(mktemp)
mono "$here/stubs/BeamService/$bin/BeamService.exe" --port "${MIVODOR_SERVICE_PORT:-0}" >"$log" 2>/dev/null &
service=$!
trap 'kill $service 2>/dev/null; rm -f "$log"' EXIT
for _ in $(seq 100); do grep -q "listening" "$log" && break; sleep 0.1; done
port=$(sed -nE 's/.*listening on 127\.0\.0\.1:([0-9]+).*/\1/p' "$log")
[ -n "$port" ] || { echo "the beam service did not start" >&2; exit 1; }
export MONO_IOMAP=all http_proxy="http://127.0.0.1:$port"
unset no_proxy NO_PROXY
mono "$here/stubs/RevitHost/$bin/RevitHost.exe" "$here/src/$bin/MivoDor.addin" "$model" "$@"
