#!/usr/bin/env bash
# Start: the private MariaDB (schema loaded once, data kept in .db/ between runs), the register
# stand-in, then the web program on http://localhost:5000.
set -u
source "$(dirname "$0")/db.sh"
trap stop_started EXIT
db_start || exit 1
stub_start || exit 1
db_load zalrevio
export ConnectionStrings__ZalrevioLive="$(connection_string zalrevio)"
cd "$ROOT/src"
dotnet run --urls http://localhost:5000
