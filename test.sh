#!/usr/bin/env bash
# Installs what a clean Debian machine lacks, builds the solution and runs all the tests.
set -euo pipefail
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive MONO_IOMAP=all

need=()
command -v mono >/dev/null || need+=(mono-complete)
ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || need+=(postgresql)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq
    apt-get install -y -qq "${need[@]}" >/dev/null
fi

# One run at a time on this machine: the stand-ins listen on fixed local ports.
exec 9>/tmp/lansalor-test.lock
flock 9

# The SQL Server stand-in (stubs/SqlServer), with fresh demo data for each run.
export SQLSTANDIN_PGDATA=${SQLSTANDIN_PGDATA:-/tmp/lansalor-test-pg}
stubs/SqlServer/run.sh reset
trap 'stubs/SqlServer/run.sh stop; stubs/IntegraPay/run.sh stop; stubs/Forte/run.sh stop' EXIT
stubs/IntegraPay/run.sh start
stubs/Forte/run.sh start

dotnet test LansaLor.sln
