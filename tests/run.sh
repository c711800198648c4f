#!/usr/bin/env bash
# Runs the built tests: each Server test class in a test host of its own (Manager is static and its
# threads outlive a test), then the other classes together. A run that fails is tried once more (Mono's
# test host can crash at exit with Manager's threads running). Ends with the sums; exit 1 when a run fails.
cd "$(dirname "$0")/.."
log=$(mktemp) out=$(mktemp)
rc=0
run() {
  for try in 1 2; do
    xvfb-run -a dotnet test tests/Tests.csproj --no-build --filter "$1" > "$out" 2>&1 && { cat "$out"; grep -h "Passed!" "$out" >> "$log"; return; }
    cat "$out"
  done
  grep -h "Failed!" "$out" >> "$log" || echo "Failed: 1, Passed: 0" >> "$log"
  rc=1
}
others=""
for class in $(grep -ho "public class Server[A-Za-z]*Tests" tests/*.cs | cut -d' ' -f3); do
  run "FullyQualifiedName~Tests.$class."
  others="$others&FullyQualifiedName!~Tests.$class."
done
run "${others#&}"
grep -o "Failed: *[0-9]*, Passed: *[0-9]*" "$log" | awk '{f += $2; p += $4} END {print p " passed, " f " failed"}'
rm -f "$log" "$out"
exit $rc
