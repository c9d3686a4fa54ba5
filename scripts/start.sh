#!/usr/bin/env bash
# Starts the stand-in server (stubs/) on a loopback port, points the built program's
# MelviTor.exe.config at it and starts MelviTor (under xvfb-run where there is no display).
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/build.sh

port="${PORT:-18080}"
mono stubs/StubServer/bin/Release/net48/StubServer.exe "$port" stubs/catalogue &
stub=$!
trap 'kill $stub' EXIT

config=src/bin/Release/net48/MelviTor.exe.config
sed -i "/name=\"ServerUrl\"/{n;s|<value>.*</value>|<value>http://127.0.0.1:$port</value>|}" "$config"

export MONO_IOMAP=all
# "TSC Pfad" restarts the program: wait for the restarted one too before the server stops.
app='mono src/bin/Release/net48/MelviTor.exe; while pgrep -f "^[^ ]*mono[^ ]* .*net48/MelviTor.exe" >/dev/null; do sleep 1; done'
if [ -n "${DISPLAY:-}" ]; then
    bash -c "$app"
else
    xvfb-run -a bash -c "$app"
fi
