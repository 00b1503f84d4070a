#!/usr/bin/env bash
# Starts and stops everything the portal needs, in order, all on 127.0.0.1:
#   the SQL Server stand-in (stubs/SqlServer/run.sh, which runs PostgreSQL under it), the other stand-ins
#   (stubs/*/run.sh), an SMTP sink on port 2525 saving each mail as a file in run/state/mail/new/,
#   fastcgi-mono-server4 serving LansaLor/src on port 9009, and nginx on port 8080 (run/nginx.conf).
# Usage: ./start.sh start | stop | status        The portal is then at http://127.0.0.1:8080/
set -u
exec 3>&- 4>&- 5>&- 6>&- 7>&- 8>&- 9>&-   # the servers started here must not inherit a caller's lock (test.sh)
ROOT="$(cd "$(dirname "$0")" && pwd)"
STATE="$ROOT/run/state"
SITE="$ROOT/LansaLor/src"
HTTP_PORT=8080
FCGI_PORT=9009
SMTP_PORT=2525
export MONO_IOMAP=all

say() { echo "start.sh: $*"; }

# The Debian packages each part needs; a fresh machine gets them with apt-get (.ci/run does).
check_packages() {
    local missing=""
    command -v mono >/dev/null || missing="$missing mono-complete"
    command -v fastcgi-mono-server4 >/dev/null || missing="$missing mono-fastcgi-server4"
    command -v nginx >/dev/null || [ -x /usr/sbin/nginx ] || missing="$missing nginx-light"
    /usr/bin/python3 -c "import aiosmtpd" 2>/dev/null || missing="$missing python3-aiosmtpd"
    ls -d /usr/lib/postgresql/*/bin >/dev/null 2>&1 || missing="$missing postgresql"
    if [ -n "$missing" ]; then
        say "missing Debian packages:$missing"
        say "install them with: apt-get install -y$missing"
        exit 1
    fi
}

port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

wait_port() {
    local i
    for i in $(seq 1 "${3:-60}"); do
        port_open "$2" && return 0
        sleep 1
    done
    say "$1 did not open port $2 (see $STATE/log/)"
    return 1
}

alive() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }

stop_pid() {
    local file="$STATE/$1.pid" pid i
    alive "$file" || { rm -f "$file"; return 0; }
    pid="$(cat "$file")"
    kill "$pid" 2>/dev/null
    for i in $(seq 1 20); do
        kill -0 "$pid" 2>/dev/null || break
        sleep 0.5
    done
    kill -0 "$pid" 2>/dev/null && kill -9 "$pid" 2>/dev/null
    rm -f "$file"
    say "stopped $1"
}

# The SQL Server stand-in first, then the other stand-ins; each has its own run.sh start|stop.
stand_ins() {
    local order=() d
    [ -x "$ROOT/stubs/SqlServer/run.sh" ] && order+=("$ROOT/stubs/SqlServer/run.sh")
    for d in "$ROOT"/stubs/*/run.sh; do
        [ -x "$d" ] && [ "$d" != "$ROOT/stubs/SqlServer/run.sh" ] && order+=("$d")
    done
    printf '%s\n' "${order[@]}"
}

start() {
    check_packages
    mkdir -p "$STATE/log" "$STATE/tmp" "$STATE/mail/tmp" "$STATE/mail/new" "$STATE/mail/cur"

    local s
    for s in $(stand_ins); do
        say "starting $(basename "$(dirname "$s")") stand-in"
        "$s" start || { say "$s start failed"; exit 1; }
    done

    if ! alive "$STATE/smtp.pid"; then
        say "starting SMTP sink on 127.0.0.1:$SMTP_PORT (mail in $STATE/mail/new)"
        nohup /usr/bin/python3 -m aiosmtpd -n -l "127.0.0.1:$SMTP_PORT" -c aiosmtpd.handlers.Mailbox "$STATE/mail" \
            >"$STATE/log/smtp.log" 2>&1 &
        echo $! >"$STATE/smtp.pid"
        wait_port "SMTP sink" "$SMTP_PORT" 20 || exit 1
    fi

    if [ ! -f "$SITE/bin/LansaLor.dll" ]; then
        say "building the portal (LansaLor/src/bin/LansaLor.dll is missing)"
        dotnet build "$ROOT/LansaLor/LansaLor.csproj" -nologo -v q || { say "build failed"; exit 1; }
    fi

    if ! alive "$STATE/fastcgi.pid"; then
        say "starting fastcgi-mono-server4 on 127.0.0.1:$FCGI_PORT for $SITE"
        (cd "$SITE" || exit 1
            nohup fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$FCGI_PORT \
            /logfile="$STATE/log/fastcgi.log" /loglevels=Standard >"$STATE/log/fastcgi-console.log" 2>&1 &
            echo $! >"$STATE/fastcgi.pid")
        wait_port "fastcgi-mono-server4" "$FCGI_PORT" 60 || exit 1
    fi

    if ! alive "$STATE/nginx.pid"; then
        say "starting nginx on http://127.0.0.1:$HTTP_PORT/"
        nginx -p "$ROOT/run/" -c "$ROOT/run/nginx.conf" || exit 1
        wait_port "nginx" "$HTTP_PORT" 20 || exit 1
    fi

    # The first request compiles the markup; it is made here so the site answers at once afterwards.
    say "first request: /anonymous/GetVersion"
    curl -s -m 300 -o /dev/null -w "start.sh: HTTP %{http_code}\n" "http://127.0.0.1:$HTTP_PORT/anonymous/GetVersion"
    say "portal at http://127.0.0.1:$HTTP_PORT/ (stop with: $0 stop)"
}

stop() {
    stop_pid nginx
    stop_pid fastcgi
    stop_pid smtp
    local s list
    list="$(stand_ins | tac)"
    for s in $list; do
        "$s" stop
    done
}

status() {
    local n
    for n in smtp fastcgi nginx; do
        if alive "$STATE/$n.pid"; then say "$n running (pid $(cat "$STATE/$n.pid"))"; else say "$n stopped"; fi
    done
    if port_open 1433; then say "SQL Server stand-in answering on 127.0.0.1:1433"; else say "SQL Server stand-in not answering"; fi
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    status) status ;;
    restart) stop; start ;;
    *) echo "usage: $0 start|stop|status|restart"; exit 2 ;;
esac
