#!/usr/bin/env bash
# Builds everything, starts the program (unless it runs already), runs the xunit tests under Mono
# against it, and stops what it started. Exits non-zero when the build or a test fails.
set -euo pipefail
cd "$(dirname "$0")/.."
scripts/build.sh
started=0
if ! curl -s -o /dev/null -m 5 http://127.0.0.1:8080/; then
    scripts/start.sh
    started=1
fi
set +e
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe \
    tests/syvitia.Tests/bin/Debug/net48/syvitia.Tests.dll -noshadow -parallel none -xml run/tests.xml
rc=$?
# the closing line: N passed, N failed
if [ -f run/tests.xml ]; then
    grep -o '<assembly [^>]*>' run/tests.xml | sed -E 's/.* passed="([0-9]+)" failed="([0-9]+)".*/tests: \1 passed, \2 failed/'
fi
set -e
[ $started -eq 1 ] && scripts/stop.sh
exit $rc
