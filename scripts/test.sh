#!/usr/bin/env bash
# Builds everything, then runs the tests under Mono and Xvfb, each test in a process of its own:
# the program ends its process on some paths (Application.Exit) as it does for its users.
set -uo pipefail
cd "$(dirname "$0")/.."

if [ -z "${MELVITOR_UNDER_XVFB:-}" ]; then
    bash scripts/build.sh || exit 1
    packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
    export MELVITOR_RUNNER="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
    MELVITOR_UNDER_XVFB=1 exec xvfb-run -a -s "-screen 0 1280x1024x24" bash "$0"
fi

# The program's saved settings, documents and temp files stay out of the user's home.
export HOME=$(mktemp -d)
export TMPDIR="$HOME/tmp" XDG_CONFIG_HOME="$HOME/.config" XDG_DATA_HOME="$HOME/.local/share"
mkdir -p "$TMPDIR"

passed=0
failed=0
for test in $(grep -h -A1 '\[Fact\]' tests/MelviTor.Tests/*.cs | grep -o 'void [A-Za-z0-9_]*' | cut -d' ' -f2); do
    if timeout 300 mono "$MELVITOR_RUNNER" tests/MelviTor.Tests/bin/Release/net48/MelviTor.Tests.dll \
        -noshadow -parallel none -method "*.$test" > "$TMPDIR/$test.log" 2>&1 \
        && grep -q "Total: 1, Errors: 0, Failed: 0, Skipped: 0" "$TMPDIR/$test.log"; then
        passed=$((passed + 1))
        echo "PASS $test"
    else
        failed=$((failed + 1))
        echo "FAIL $test"
        grep -vE '^\s+at (System|Xunit|\(wrapper)|^X11 Error|^  (Error|Request|Resource|Serial|Hwnd|Control):' "$TMPDIR/$test.log" | head -40
    fi
done

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$passed" -gt 0 ]
