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
  -noappdomain -noshadow -notrait Paths=Windows -xml TestResults/results.xml "$@"
rc=$?
# The distributor file import (its tests have the trait Paths=Windows) lists a folder and then opens
# folder + "\" + name, and reads its dates day first: its tests run in a second pass as its callers run it
# on Mono, with the "\" of its paths mapped to "/" (MONO_IOMAP=all) and the culture of its hosts (en-GB).
xvfb-run -a env MONO_IOMAP=all LANG=en_GB.UTF-8 mono TestResults/runner/xunit.console.exe \
  tests/CallaTo.Tests/bin/Debug/net48/CallaTo.Tests.dll -noappdomain -noshadow -trait Paths=Windows \
  -xml TestResults/results-windowspaths.xml "$@" || rc=1
passed=0 failed=0
for xml in TestResults/results.xml TestResults/results-windowspaths.xml; do
  [ -f "$xml" ] || { rc=1; continue; }
  passed=$((passed + $(grep -o ' passed="[0-9]*"' "$xml" | head -1 | grep -o '[0-9]*' || echo 0)))
  failed=$((failed + $(grep -o ' failed="[0-9]*"' "$xml" | head -1 | grep -o '[0-9]*' || echo 0)))
done
echo "$passed passed, $failed failed"
exit $rc
