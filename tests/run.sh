#!/usr/bin/env bash
# Builds ExchBGCS, its stand-ins and its tests, then runs every test under mono and Xvfb.
# Ends with a line "N passed, N failed"; exits non-zero when a build or a test fails.
set -u
cd "$(dirname "$0")/.."
dotnet build ExchBGCS.slnx -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
runner=tests/bin/Debug/net48/runner
work=$(mktemp -d)
# The registry and HOME of this run alone: nothing of the machine's is read or written.
export MONO_REGISTRY_PATH="$work/registry" HOME="$work/home" programdata="$work/"
mkdir -p "$HOME"
xvfb-run -a mono "$runner/xunit.console.exe" "$runner/ExchBGCS.Tests.dll" -noshadow -noappdomain 2>&1 | tee "$work/out.txt"
summary=$(grep -E 'Total: [0-9]+' "$work/out.txt" | tail -n 1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
if [ -z "$summary" ]; then total=0; failed=1; errors=0; skipped=0; fi
failed=$((failed + errors))
echo "$((total - failed - skipped)) passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$total" -gt 0 ]
