#!/usr/bin/env bash
# Builds the web project into src/bin, the stand-ins of stubs/ and the tests.
set -euo pipefail
cd "$(dirname "$0")/.."
for p in stubs/SqlServerStandIn/SqlServerStandIn.csproj stubs/SqlServerStandIn/DbLoad/DbLoad.csproj \
         stubs/WeChatStandIn/WeChatStandIn.csproj src/syvitia.csproj tests/syvitia.Tests/syvitia.Tests.csproj; do
    dotnet build "$p" -nologo -v q -clp:ErrorsOnly
done
