#!/usr/bin/env bash
# Builds every project and runs the xunit tests under Mono; exits non-zero when a build or a test fails.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Welririx.Billing.Tests.csproj
dotnet build example/DelinquencyExample.csproj
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
status=0
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Welririx.Billing.Tests.dll \
    | tee tests/bin/xunit.out || status=$?
awk '/Total: /{gsub(",", ""); for (i = 1; i < NF; i++) { if ($i == "Total:") t = $(i+1); if ($i == "Failed:") f = $(i+1); if ($i == "Errors:") e = $(i+1) }
     print t - f - e " passed, " f + e " failed" }' tests/bin/xunit.out
exit $status
