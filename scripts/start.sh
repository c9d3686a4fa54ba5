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
if [ -n "${DISPLAY:-}" ]; then
    mono src/bin/Release/net48/MelviTor.exe
else
    xvfb-run -a mono src/bin/Release/net48/MelviTor.exe
fi
