#!/usr/bin/env bash
# Installs what the build and the run need (Debian's Mono, libgdiplus, Xvfb) where it is missing,
# then builds the program, the stand-in server and the tests.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! ls /usr/lib/libgdiplus.so* >/dev/null 2>&1; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -qq
    apt-get install -y -qq mono-complete libgdiplus xvfb xauth >/dev/null
fi

dotnet build tests/MelviTor.Tests/MelviTor.Tests.csproj -c Release -nologo -v quiet
