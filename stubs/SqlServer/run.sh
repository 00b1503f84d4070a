#!/bin/bash
# Starts and stops the SQL Server stand-in: a PostgreSQL cluster (one database per company database,
# made from sql/compat.sql and sql/<database>/schema.sql, schema-*.sql, seed.sql, seed-*.sql when new, each seed followed by sql/identities.sql) and the TDS server in front
# of it on 127.0.0.1:${SQLSTANDIN_PORT:-1433}. Usage: run.sh start|stop|reset (reset drops the data).
# The cluster's files go to $SQLSTANDIN_PGDATA (default .run/pg here; as root, the postgres user must be
# able to reach that folder, else point it at e.g. /tmp/sqlstandin-pg).
set -e
exec 3>&- 4>&- 5>&- 6>&- 7>&- 8>&- 9>&-   # the servers started here must not inherit a caller's lock (test.sh)
here=$(cd "$(dirname "$0")" && pwd)
run=${SQLSTANDIN_RUN:-$here/.run}
pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
pgport=${SQLSTANDIN_PGPORT:-54329}
port=${SQLSTANDIN_PORT:-1433}
pgdata=${SQLSTANDIN_PGDATA:-$run/pg}
as_pg() { if [ "$(id -u)" = 0 ]; then su postgres -s /bin/sh -c "$*"; else sh -c "$*"; fi; }
psql_() { "$pgbin/psql" -h 127.0.0.1 -p "$pgport" -U postgres -v ON_ERROR_STOP=1 -q "$@"; }

start() {
    mkdir -p "$run" "$pgdata"
    [ "$(id -u)" = 0 ] && chown postgres "$pgdata" && chmod 700 "$pgdata"
    if [ ! -f "$pgdata/PG_VERSION" ]; then
        as_pg "'$pgbin/initdb' -D '$pgdata' -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 --locale-provider=icu --icu-locale=en-US" >/dev/null
    fi
    as_pg "'$pgbin/pg_ctl' -D '$pgdata' status" >/dev/null 2>&1 ||
        as_pg "'$pgbin/pg_ctl' -D '$pgdata' -l '$pgdata/server.log' -w -o \"-p $pgport -c listen_addresses=127.0.0.1 -c unix_socket_directories=''\" start" >/dev/null
    for dir in "$here"/sql/*/; do
        db=$(basename "$dir" | tr 'A-Z' 'a-z')
        if [ -z "$(psql_ -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$db'")" ]; then
            psql_ -d postgres -c "CREATE DATABASE $db" -c "ALTER DATABASE $db SET search_path = public, pg_catalog"
            psql_ -d "$db" -f "$here/sql/compat.sql" $(for f in "$dir"schema.sql "$dir"schema-*.sql; do
                [ -f "$f" ] && echo -f "$f"; done) $(for f in "$dir"seed.sql "$dir"seed-*.sql; do
                [ -f "$f" ] && echo -f "$f" -f "$here/sql/identities.sql"; done)
        fi
    done
    if ! (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
        dotnet build "$here/SqlServer.csproj" -c Release -o "$run/bin" -nologo -v q >"$run/build.log" 2>&1 || { cat "$run/build.log"; exit 1; }
        SQLSTANDIN_PORT=$port SQLSTANDIN_PG="Host=127.0.0.1;Port=$pgport;Username=postgres" \
            nohup dotnet "$run/bin/SqlServer.dll" "$here/sql" >"$run/server.log" 2>&1 &
        echo $! >"$run/server.pid"
        for _ in $(seq 100); do (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
        (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null || { cat "$run/server.log"; exit 1; }
    fi
    echo "SQL Server stand-in on 127.0.0.1:$port (PostgreSQL on 127.0.0.1:$pgport)"
}

stop() {
    if [ -f "$run/server.pid" ]; then kill "$(cat "$run/server.pid")" 2>/dev/null || true; rm -f "$run/server.pid"; fi
    if [ -f "$pgdata/PG_VERSION" ]; then as_pg "'$pgbin/pg_ctl' -D '$pgdata' -m fast -w stop" >/dev/null 2>&1 || true; fi
}

case "$1" in
    start) start ;;
    stop) stop ;;
    reset) stop; rm -rf "$pgdata"; start ;;
    *) echo "usage: $0 start|stop|reset" >&2; exit 2 ;;
esac
