#!/usr/bin/env bash
# The one test command (see README): builds everything, then runs the xunit tests under Mono and Xvfb
# and ends with a line "N passed, N failed".
set -eu
cd "$(dirname "$0")/.."
dotnet build MivoDor.slnx -nologo -v q -clp:ErrorsOnly
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# The add-in reads and writes Documents/MivoDor ($HOME under Mono): the tests get a home of their own.
export HOME="$(mktemp -d)"
export MONO_IOMAP=all
mkdir -p TestResults
run=(mono "$runner" tests/MivoDor.Tests/bin/Debug/MivoDor.Tests.dll -noappdomain -parallel none -nologo)
[ -n "${DISPLAY:-}" ] || run=(xvfb-run -a -s "-screen 0 1600x1000x24" "${run[@]}")
set +e
"${run[@]}" 2>&1 | tee TestResults/output.txt
set -e
summary=$(grep -E "Total: [0-9]+" TestResults/output.txt | tail -n 1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
[ -n "$summary" ] || { echo "0 passed, 1 failed"; exit 1; }
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$((failed + errors))" -eq 0 ]
