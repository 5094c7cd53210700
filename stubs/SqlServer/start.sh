#!/usr/bin/env bash
# SQL Server replacement: starts a throwaway PostgreSQL cluster (run by the postgres user, on
# loopback) and the TDS listener in front of it, on the port the program's App.config names.
# Usage: stubs/SqlServer/start.sh [stop]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$here/../.." && pwd)
work=${BG_STUB_DIR:-/tmp/buscagrupos-sqlserver}
pgport=${BG_PG_PORT:-54329}
tdsport=${BG_TDS_PORT:-14330}
pgbin=$(pg_config --bindir 2>/dev/null || echo /usr/lib/postgresql/15/bin)
[ -x "$pgbin/initdb" ] || pgbin=/usr/lib/postgresql/15/bin

stop() {
    if [ -f "$work/tds.pid" ]; then kill "$(cat "$work/tds.pid")" 2>/dev/null || true; rm -f "$work/tds.pid"; fi
    if [ -f "$work/pg/postmaster.pid" ]; then su postgres -s /bin/sh -c "'$pgbin/pg_ctl' -D '$work/pg' -m fast stop" >/dev/null || true; fi
}

if [ "${1:-}" = "stop" ]; then stop; exit 0; fi
stop
rm -rf "$work"
mkdir -p "$work"
chown postgres "$work"
su postgres -s /bin/sh -c "'$pgbin/initdb' -D '$work/pg' -U buscagrupos --auth=trust -E UTF8 --locale=C.UTF-8" >"$work/initdb.log"
su postgres -s /bin/sh -c "'$pgbin/pg_ctl' -D '$work/pg' -w -l '$work/pg.log' -o \"-p $pgport -k '$work' -c listen_addresses=127.0.0.1 -c fsync=off\" start" >/dev/null
"$pgbin/createdb" -h 127.0.0.1 -p "$pgport" -U buscagrupos buscagrupos

dotnet build -c Release -v q -nologo "$here/SqlServer.csproj" -o "$work/bin" >"$work/build.log"
nohup dotnet "$work/bin/SqlServer.dll" --port "$tdsport" --schema "$root/db/schema.sql" \
    --pg "Host=127.0.0.1;Port=$pgport;Username=buscagrupos;Database=buscagrupos;Maximum Pool Size=200" \
    >"$work/tds.log" 2>&1 &
echo $! >"$work/tds.pid"
for _ in $(seq 1 100); do
    if grep -q "TDS listening" "$work/tds.log"; then echo "SQL Server replacement on 127.0.0.1:$tdsport"; exit 0; fi
    if ! kill -0 "$(cat "$work/tds.pid")" 2>/dev/null; then cat "$work/tds.log"; exit 1; fi
    sleep 0.3
done
echo "TDS listener did not start"; cat "$work/tds.log"; exit 1
