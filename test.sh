#!/usr/bin/env bash
# Builds everything, starts the stand-ins with a new test database (solberio_test) and runs the
# tests under Mono and Xvfb (SolbeRio's form needs a display).
# Prints "N passed, N failed" and exits non-zero when a test fails.
set -u
cd "$(dirname "$0")"
dotnet build SolbeRio.sln -nologo -v q || exit 1
bash stubs/start.sh --fresh solberio_test || exit 1

runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
mkdir -p TestResults && rm -f TestResults/results.xml
xvfb-run -a mono "$runner" tests/CallaTo.Tests/bin/Debug/net48/CallaTo.Tests.dll -noshadow -xml TestResults/results.xml "$@"
rc=$?
if [ -f TestResults/results.xml ]; then
  passed=$(grep -o ' passed="[0-9]*"' TestResults/results.xml | head -1 | grep -o '[0-9]*')
  failed=$(grep -o ' failed="[0-9]*"' TestResults/results.xml | head -1 | grep -o '[0-9]*')
  echo "${passed:-0} passed, ${failed:-0} failed"
else
  echo "0 passed, 0 failed"
  rc=1
fi
exit $rc
