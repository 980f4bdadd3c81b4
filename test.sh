#!/usr/bin/env bash
# Builds everything, starts the stand-ins with a new test database (solberio_test) holding the sample
# data of tests/CallaTo.Tests/Data, and runs the tests under Mono and Xvfb (SolbeRio's form needs a display).
# Prints "N passed, N failed" and exits non-zero when a test fails.
set -u
cd "$(dirname "$0")"
dotnet build SolbeRio.sln -nologo -v q || exit 1
bash stubs/start.sh --fresh solberio_test || exit 1
for data in tests/CallaTo.Tests/Data/*.sql; do
  psql -h 127.0.0.1 -p "${SOLBERIO_PGPORT:-55432}" -U postgres -X -q -v ON_ERROR_STOP=1 -d solberio_test -f "$data" || exit 1
done

# The tests run in the runner's own application domain, as SolbeRio runs in its own: there the
# appSettings survive System.Web's configuration (HttpUtility), which they don't in a second domain.
# So the runner gets the tests' App.config as its own config.
rm -rf TestResults && mkdir -p TestResults
cp -r "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48" TestResults/runner
sed "s/11433/${SOLBERIO_SQLPORT:-11433}/" tests/CallaTo.Tests/App.config > TestResults/runner/xunit.console.exe.config
xvfb-run -a mono TestResults/runner/xunit.console.exe tests/CallaTo.Tests/bin/Debug/net48/CallaTo.Tests.dll \
  -noappdomain -noshadow -xml TestResults/results.xml "$@"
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
