#!/usr/bin/env bash
# Installs what the build and the tests need (Debian packages), builds everything and runs the
# tests under Mono. The last line is "N passed, M failed".
set -euo pipefail
cd "$(dirname "$0")"

need=()
command -v mono >/dev/null || need+=(mono-devel)
command -v pandoc >/dev/null || need+=(pandoc)
command -v g++ >/dev/null || need+=(g++)
command -v npm >/dev/null || need+=(npm)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

dotnet build zennoren.sln -c Debug -nologo -v quiet

runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
log=$(mktemp)
status=0
MONO_IOMAP=all mono "$runner" tests/zennoren.Tests/bin/Debug/net48/zennoren.Tests.dll -noshadow -nologo | tee "$log" || status=$?
total=$(grep -oE 'Total: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+' || echo 0)
failed=$(grep -oE 'Failed: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+' || echo 0)
errors=$(grep -oE 'Errors: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+' || echo 0)
skipped=$(grep -oE 'Skipped: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+' || echo 0)
rm -f "$log"
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
exit $status
