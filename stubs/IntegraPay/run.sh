#!/bin/bash
# Starts and stops the stand-in for the IntegraPay gateway (REST API, PayLink SOAP service and card vault) on
# 127.0.0.1:${INTEGRAPAY_PORT:-8602}. Usage: run.sh start|stop. Its pid and log are kept in .run/ here.
set -e
exec 3>&- 4>&- 5>&- 6>&- 7>&- 8>&- 9>&-   # the servers started here must not inherit a caller's lock (test.sh)
here=$(cd "$(dirname "$0")" && pwd)
run=$here/.run
port=${INTEGRAPAY_PORT:-8602}
listening() { (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null; }

start() {
    mkdir -p "$run"
    if ! listening; then
        nohup python3 "$here/integrapay.py" "$port" >"$run/server.log" 2>&1 &
        echo $! >"$run/server.pid"
        for _ in $(seq 50); do listening && break; sleep 0.1; done
        listening || { cat "$run/server.log"; exit 1; }
    fi
    echo "IntegraPay stand-in on 127.0.0.1:$port"
}

stop() {
    if [ -f "$run/server.pid" ]; then kill "$(cat "$run/server.pid")" 2>/dev/null || true; rm -f "$run/server.pid"; fi
}

case "$1" in
    start) start ;;
    stop) stop ;;
    *) echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
