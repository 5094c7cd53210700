#!/usr/bin/env bash
# Builds and runs all tests: installs what a fresh machine lacks, starts an X display and the SQL
# Server replacement (stubs/SqlServer), runs the xunit tests under Mono in es-MX, stops both.
set -euo pipefail
cd "$(dirname "$0")/.."
export DEBIAN_FRONTEND=noninteractive
need=""
for p in mono-complete xvfb libgdiplus fonts-liberation postgresql-15 poppler-utils; do
    dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then apt-get update -qq && apt-get install -y -qq $need >/dev/null; fi

export DISPLAY=${DISPLAY:-:97}
Xvfb "$DISPLAY" -screen 0 1600x1000x24 >/dev/null 2>&1 &
xvfb=$!
trap 'bash stubs/SqlServer/start.sh stop; kill $xvfb 2>/dev/null || true' EXIT
bash stubs/SqlServer/start.sh

export LANG=es_MX.UTF-8
set +e
DOTNET_CLI_UI_LANGUAGE=en dotnet test tests/BuscaGrupos.Tests 2>&1 | tee /tmp/buscagrupos-tests.log
status=${PIPESTATUS[0]}
set -e
line=$(grep -E "(Passed|Failed)! +- Failed: +[0-9]+, Passed: +[0-9]+" /tmp/buscagrupos-tests.log | tail -1 || true)
if [ -n "$line" ]; then
    echo "$line" | sed -E 's/.*Failed: +([0-9]+), Passed: +([0-9]+).*/\2 passed, \1 failed/'
fi
exit "$status"
