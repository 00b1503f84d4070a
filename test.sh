#!/usr/bin/env bash
# Installs what a clean Debian machine lacks, builds the solution and runs all the tests.
set -euo pipefail
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive MONO_IOMAP=all

need=()
command -v mono >/dev/null || need+=(mono-complete)
ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || need+=(postgresql)
# The portal's start script (./start.sh): web server, FastCGI host and SMTP sink
command -v fastcgi-mono-server4 >/dev/null || need+=(mono-fastcgi-server4)
command -v nginx >/dev/null || [ -x /usr/sbin/nginx ] || need+=(nginx-light)
/usr/bin/python3 -c "import aiosmtpd" 2>/dev/null || need+=(python3-aiosmtpd)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq
    apt-get install -y -qq "${need[@]}" >/dev/null
fi

# One run at a time on this machine: the stand-ins listen on fixed local ports.
# (flock -o: the lock stays with flock itself, so no server or build node started below inherits it)
[ -n "${LANSALOR_TEST_LOCKED:-}" ] || exec env LANSALOR_TEST_LOCKED=1 flock -o /tmp/lansalor-test.lock "$0" "$@"

# The SQL Server stand-in (stubs/SqlServer), with fresh demo data for each run.
export SQLSTANDIN_PGDATA=${SQLSTANDIN_PGDATA:-/tmp/lansalor-test-pg}
stubs/SqlServer/run.sh reset
trap './start.sh stop' EXIT

# ./start.sh starts the other stand-ins (stubs/*/run.sh) and the portal, for its HTTP tests (tests/PortalHttpTests.cs).
dotnet build LansaLor.sln
./start.sh start
dotnet test LansaLor.sln --no-build
