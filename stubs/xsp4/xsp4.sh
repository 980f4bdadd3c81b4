#!/usr/bin/env bash
# Stand-in for the command xsp4 (Mono's ASP.NET web server, Debian's mono-xsp4): Debian's xsp4.exe names TLS
# types that Debian's Mono no longer has (Mono.Security.Protocol.Tls), so it stops at its start with a
# TypeLoadException. This runs the same xsp4.exe, with those references moved to MonoSecurityTls.cs, from the
# bin/ folder of the web application (where ASP.NET finds it too). Plain HTTP only.
#   bash stubs/xsp4/xsp4.sh SITE [xsp4 options]     e.g. bash stubs/xsp4/xsp4.sh examples/web --address 127.0.0.1 --port 8080
set -eu
here=$(cd "$(dirname "$0")" && pwd)
site=$(cd "$1" && pwd); shift
bin="$site/bin"
mkdir -p "$bin"
if [ ! -f "$bin/xsp4.exe" ] || [ "$bin/xsp4.exe" -ot /usr/lib/mono/4.5/xsp4.exe ] || [ "$bin/xsp4.exe" -ot "$here/MonoSecurityTls.cs" ]; then
  cecil=$(ls -d /usr/lib/mono/gac/Mono.Cecil/0.11.* | tail -1)
  tmp=$(mktemp -d)
  mcs -nologo -target:library -out:"$bin/MonoSecurityTls.dll" "$here/MonoSecurityTls.cs"
  mcs -nologo -r:"$cecil/Mono.Cecil.dll" -out:"$tmp/Retarget.exe" "$here/Retarget.cs"
  MONO_PATH="$cecil" mono "$tmp/Retarget.exe" /usr/lib/mono/4.5/xsp4.exe "$bin/xsp4.exe"
  rm -rf "$tmp"
fi
cd "$site"
exec mono "$bin/xsp4.exe" "$@"
