#!/usr/bin/env bash
# Builds the SQL Server stand-in, the program and the tests, then runs the tests under Xvfb and Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build -v q stubs/SqlServer/SqlServer.csproj -c Release
dotnet build -v q tests/Tests.csproj
export MONO_IOMAP=all
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
results=$(mktemp)
status=0
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    tests/bin/Debug/net48/Tests.dll -parallel none -noshadow -xml "$results" || status=$?
python3 -c "import sys, xml.etree.ElementTree as E; a = E.parse(sys.argv[1]).getroot().find('assembly'); print(a.get('passed'), 'passed,', int(a.get('failed')) + int(a.get('errors', 0)), 'failed')" "$results"
exit $status
