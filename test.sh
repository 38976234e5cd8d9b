#!/usr/bin/env bash
# Builds every part and runs every test under Mono; ends with the line "N passed, N failed".
set -eu
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Backend.slnx -nologo -v q
out=tests/bin/Debug/net48
rm -f "$out/results.xml"
# The runner runs from its copy in the output folder, so that Application.StartupPath is that
# folder, with the web stand-in started.
stubs/web/start.sh mono "$out/xunit.console.exe" "$out/Tests.dll" -noshadow -xml "$out/results.xml" || true
passed=$(grep -o 'passed="[0-9]*"' "$out/results.xml" | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$out/results.xml" | head -1 | tr -dc 0-9)
echo "${passed:-0} passed, ${failed:-1} failed"
[ "${failed:-1}" = 0 ] && [ "${passed:-0}" -gt 0 ]
