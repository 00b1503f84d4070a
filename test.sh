#!/usr/bin/env bash
# Installs what a clean Debian machine lacks, builds the solution and runs all the tests.
set -euo pipefail
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive MONO_IOMAP=all

need=()
command -v mono >/dev/null || need+=(mono-complete)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq
    apt-get install -y -qq "${need[@]}" >/dev/null
fi

dotnet test LansaLor.sln
