#!/usr/bin/env bash
# Starts, once, what SolbeRio and CallaTo need on this machine in place of the servers that can't be
# had here: PostgreSQL (a cluster of its own, 127.0.0.1:55432), the database solberio loaded from
# CallaTo/Database, the SQL Server stand-in (stubs/SqlServer, 127.0.0.1:11433) and the mail server
# stand-in (stubs/smtp, 127.0.0.1:10025, keeping each mail under <run>/smtp/).
# Safe to call twice: what runs already is left as it is.
#   bash stubs/start.sh                  start, and create the database solberio if it is missing
#   bash stubs/start.sh --fresh NAME     start, and create the database NAME anew (the tests' database),
#                                        its folders under <run>/NAME/
# The run folder (SOLBERIO_RUN, default /tmp/solberio/) holds the cluster, the logs and the folders
# that the settings name (reports/, import/, mailer/, dashboard/). SOLBERIO_PGPORT, SOLBERIO_SQLPORT and
# SOLBERIO_SMTPPORT move the three servers (a second set beside the first; the configs name 11433, the
# setting SMTPPORTNO of a database loaded here names SOLBERIO_SMTPPORT).
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
run=${SOLBERIO_RUN:-/tmp/solberio}
pgport=${SOLBERIO_PGPORT:-55432}
sqlport=${SOLBERIO_SQLPORT:-11433}
smtpport=${SOLBERIO_SMTPPORT:-10025}
pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
export PGOPTIONS="-c client_min_messages=warning"
psql_=(psql -h 127.0.0.1 -p $pgport -U postgres -X -q -v ON_ERROR_STOP=1)

as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

mkdir -p "$run"/{reports,dashboard,import,mailer,favouritedata,work/treeImgs}
# the favourite files of the mailer folder, with no favourites yet
cp -n "$root"/SolbeRio/Mailer/*.xml "$run/mailer/"

# ODBC: the FreeTDS driver, registered under the name that the connection string gives
if ! odbcinst -q -d -n FreeTDS >/dev/null 2>&1; then
  odbcinst -i -d -f /usr/share/tdsodbc/odbcinst.ini >/dev/null
fi

# PostgreSQL
if ! listening $pgport; then
  if [ ! -f "$run/pg/PG_VERSION" ]; then
    mkdir -p "$run/pg"
    [ "$(id -u)" = 0 ] && chown postgres "$run/pg"
    as_pg "$pgbin/initdb" -D "$run/pg" -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 >/dev/null
  fi
  as_pg "$pgbin/pg_ctl" -D "$run/pg" -l "$run/pg/server.log" -w \
    -o "-h 127.0.0.1 -p $pgport -c unix_socket_directories= -c max_connections=300" start >/dev/null
fi

# load DATABASE BASE: (re)creates the database (the stand-in's T-SQL objects, then CallaTo/Database),
# its settings naming folders under BASE
load() {
  "${psql_[@]}" -d postgres -c "drop database if exists $1 with (force)" -c "create database $1"
  local files=(-f "$root/stubs/SqlServer/tsql.sql")
  for f in "$root"/CallaTo/Database/*.sql; do files+=(-f "$f"); done
  "${psql_[@]}" -d "$1" -v base="$2" -v smtpport=$smtpport "${files[@]}"
}
if [ "${1:-}" = --fresh ]; then
  mkdir -p "$run/$2"/{reports,dashboard,import,mailer,favouritedata}
  load "$2" "$run/$2/"
elif [ -z "$("${psql_[@]}" -d postgres -tAc "select 1 from pg_database where datname = 'solberio'")" ]; then
  load solberio "$run/"
fi

# the SQL Server stand-in (started anew after --fresh: its pooled connections to the old database are gone)
if [ "${1:-}" = --fresh ] && [ -f "$run/sqlserver.pid" ] && listening $sqlport; then
  kill "$(cat "$run/sqlserver.pid")" 2>/dev/null || true
  for _ in $(seq 20); do listening $sqlport || break; sleep 0.25; done
fi
if ! listening $sqlport; then
  dll="$root/stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll"
  [ -f "$dll" ] || dotnet build "$root/stubs/SqlServer" -nologo -v q >/dev/null
  setsid nohup dotnet "$dll" $sqlport "Host=127.0.0.1;Port=$pgport;Username=postgres;Maximum Pool Size=250;Include Error Detail=true" \
    >"$run/sqlserver.log" 2>&1 < /dev/null &
  echo $! > "$run/sqlserver.pid"
  for _ in $(seq 60); do listening $sqlport && break; sleep 0.5; done
  listening $sqlport || { echo "the SQL Server stand-in did not start: see $run/sqlserver.log" >&2; exit 1; }
fi

# the mail server stand-in: STARTTLS with a certificate of its own CA, which cert.sh makes trusted here
# (Mono's store included), and AUTH with the SMTPUSERNAME and SMTPPASSWORD of 09_settings.sql
if ! listening $smtpport; then
  bash "$root/stubs/smtp/cert.sh" "$run/smtp"
  setsid nohup /usr/bin/python3 "$root/stubs/smtp/smtp.py" $smtpport "$run/smtp" reports reports \
    >"$run/smtp.log" 2>&1 < /dev/null &
  echo $! > "$run/smtp.pid"
  for _ in $(seq 40); do listening $smtpport && break; sleep 0.25; done
  listening $smtpport || { echo "the mail server stand-in did not start: see $run/smtp.log" >&2; exit 1; }
fi
