#!/usr/bin/env bash
# Builds the whole tree and runs every test (net48, tests run through Mono).
set -euo pipefail
cd "$(dirname "$0")"
for m in stubs/*/Makefile; do make -s -C "$(dirname "$m")"; done
dotnet build EyeTrackingSuite.sln -c Release -nologo -v q
export MONO_IOMAP=all
export LD_PRELOAD="$PWD/stubs/kernel32/libkernel32.so${LD_PRELOAD:+:$LD_PRELOAD}"
log=$(mktemp)
status=0
# Test classes of an assembly run one after another: Mono 6.8 crashed now and then (SIGSEGV in its
# string hash, inside the reflection call of a test) while classes ran side by side in one host.
dotnet test EyeTrackingSuite.sln -c Release --no-build -nologo -- xUnit.ParallelizeTestCollections=false 2>&1 | tee "$log" || status=$?
# Repeat the failures last, where a shortened log still shows them.
if [ "$status" -ne 0 ]; then
    echo "== failures =="
    grep -E -A12 "^\s*Failed |Failed!|\[FAIL\]|aborted|error" "$log" | head -150
    # A crashed test host prints no summary line: name the test assemblies that have none.
    for dll in $(grep -o "^Test run for .*\.dll" "$log" | sed 's|.*/||'); do
        grep -q -- "- $dll (" "$log" || echo "no result from $dll"
    done
fi
rm -f "$log"
exit "$status"
