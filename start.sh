#!/usr/bin/env bash
# Starts the stand-ins (stubs/start.sh) and runs SolbeRio once under Xvfb, from the working folder
# <run>/work (its tree XML files go there, named treeImgs\<user>...XML). SolbeRio ends by itself; its
# reports, mails and logs land in the folders that the settings name (under the run folder, default
# /tmp/solberio/).
set -eu
root=$(cd "$(dirname "$0")" && pwd)
run=${SOLBERIO_RUN:-/tmp/solberio}
bash "$root/stubs/start.sh"
exe="$root/SolbeRio/bin/Debug/net48/SolbeRio.exe"
[ -f "$exe" ] || dotnet build "$root/SolbeRio/SolbeRio.csproj" -nologo -v q >/dev/null
cd "$run/work"
xvfb-run -a mono "$exe"
echo "SolbeRio ended; its log: $(ls -t "$run"/import/*FavouriteReportLog_* 2>/dev/null | head -1)"
