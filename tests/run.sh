#!/usr/bin/env bash
# Builds the library, its stand-ins, the example and the tests, then runs the tests under Mono and Xvfb.
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build MitaRex.slnx -nologo -v q || exit 1
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
xvfb-run -a mono "$runner" tests/bin/Debug/net48/MitaRex.Tests.dll -noshadow 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
total=$(grep -o 'Total: [0-9]*' "$log" | tail -1 | grep -o '[0-9]*')
failed=$(grep -o 'Failed: [0-9]*' "$log" | tail -1 | grep -o '[0-9]*')
errors=$(grep -o 'Errors: [0-9]*' "$log" | tail -1 | grep -o '[0-9]*')
skipped=$(grep -o 'Skipped: [0-9]*' "$log" | tail -1 | grep -o '[0-9]*')
echo "$(( ${total:-0} - ${failed:-0} - ${skipped:-0} )) passed, $(( ${failed:-0} + ${errors:-0} )) failed"
rm -f "$log"
[ "${total:-0}" -gt 0 ] || exit 1
exit "$status"
