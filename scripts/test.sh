#!/usr/bin/env bash
# Build and test: starts the private MariaDB unless it runs, loads the schema into a fresh test
# database, starts the register stand-in, runs dotnet test, stops what it started. Last line:
# "N passed, N failed".
set -u
source "$(dirname "$0")/db.sh"
trap stop_started EXIT
db_start || exit 1
stub_start || exit 1
db_sql -e "DROP DATABASE IF EXISTS zalrevio_test"
db_load zalrevio_test
export ConnectionStrings__ZalrevioLive="$(connection_string zalrevio_test)"
cd "$ROOT"
dotnet test tests/IxveNor.Tests/IxveNor.Tests.csproj 2>&1 | tee "$DB_DIR/test.log"
status=${PIPESTATUS[0]}
line=$(grep -E "(Passed|Failed)! +- +Failed: +[0-9]+, +Passed: +[0-9]+" "$DB_DIR/test.log" | tail -1)
passed=$(echo "$line" | sed -E 's/.*Passed: +([0-9]+).*/\1/')
failed=$(echo "$line" | sed -E 's/.*Failed: +([0-9]+),.*/\1/')
echo "${passed:-0} passed, ${failed:-0} failed"
exit $status
