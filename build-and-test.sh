#!/usr/bin/env bash
# Builds the whole tree and runs every test (net48, tests run through Mono).
set -euo pipefail
cd "$(dirname "$0")"
for m in stubs/*/Makefile; do make -s -C "$(dirname "$m")"; done
dotnet build EyeTrackingSuite.sln -c Release -nologo -v q
export MONO_IOMAP=all
export LD_PRELOAD="$PWD/stubs/kernel32/libkernel32.so${LD_PRELOAD:+:$LD_PRELOAD}"
dotnet test EyeTrackingSuite.sln -c Release --no-build -nologo
