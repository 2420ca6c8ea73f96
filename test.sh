#!/usr/bin/env bash
# Builds every project of the repo and runs all the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build SellaVia.ImageMap.slnx -nologo -v q
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
for dll in tests/*/bin/Debug/net48/*.Tests.dll; do
  mono "$runner" "$dll" -noappdomain || status=1
done
exit $status
