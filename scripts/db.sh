# Sourced by test.sh and start.sh: a private MariaDB (Debian's mariadb-server) with its data in
# .db/ inside the repo, listening on the loopback address only, with lower_case_table_names=1.
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
DB_PORT="${DB_PORT:-3307}"
DB_DIR="$ROOT/.db"
DB_SOCK="$DB_DIR/mysqld.sock"
DB_STARTED=""
STUB_PORT="${STUB_PORT:-5100}"
STUB_PID=""

db_sql() { mariadb --no-defaults --socket="$DB_SOCK" -uroot "$@"; }

db_start() {
    if mariadb-admin --no-defaults --socket="$DB_SOCK" -uroot ping >/dev/null 2>&1; then return 0; fi
    if [ ! -d "$DB_DIR/data/mysql" ]; then
        mkdir -p "$DB_DIR/data"
        mariadb-install-db --no-defaults --datadir="$DB_DIR/data" --user=root \
            --auth-root-authentication-method=normal --skip-test-db >"$DB_DIR/install.log" 2>&1 || { cat "$DB_DIR/install.log"; return 1; }
    fi
    mariadbd --no-defaults --datadir="$DB_DIR/data" --socket="$DB_SOCK" --port="$DB_PORT" \
        --bind-address=127.0.0.1 --lower_case_table_names=1 --user=root \
        --pid-file="$DB_DIR/mysqld.pid" --log-error="$DB_DIR/error.log" &
    DB_STARTED=1
    for _ in $(seq 1 60); do
        mariadb-admin --no-defaults --socket="$DB_SOCK" -uroot ping >/dev/null 2>&1 && break
        sleep 1
    done
    db_sql -e "CREATE USER IF NOT EXISTS 'zalrevio'@'127.0.0.1' IDENTIFIED BY 'zalrevio';
               CREATE USER IF NOT EXISTS 'zalrevio'@'localhost' IDENTIFIED BY 'zalrevio';
               GRANT ALL ON *.* TO 'zalrevio'@'127.0.0.1'; GRANT ALL ON *.* TO 'zalrevio'@'localhost';"
}

# Loads the schema into database $1 when it has no tables yet.
db_load() {
    db_sql -e "CREATE DATABASE IF NOT EXISTS \`$1\`"
    if [ -z "$(db_sql -N -e "SHOW TABLES" "$1")" ]; then db_sql "$1" < "$ROOT/src/Database/schema.sql"; fi
}

connection_string() { echo "Server=127.0.0.1;Port=$DB_PORT;Database=$1;Uid=zalrevio;Pwd=zalrevio;SslMode=Disabled;"; }

# Builds and starts the register stand-in (stubs/RegisterStub) on 127.0.0.1:$STUB_PORT, waits
# until it answers, and points the program's Register:BaseURL setting at it.
stub_start() {
    dotnet build "$ROOT/stubs/RegisterStub" >"$DB_DIR/stub-build.log" 2>&1 || { cat "$DB_DIR/stub-build.log"; return 1; }
    dotnet "$ROOT/stubs/RegisterStub/bin/Debug/net10.0/RegisterStub.dll" --urls "http://127.0.0.1:$STUB_PORT" >"$DB_DIR/stub.log" 2>&1 &
    STUB_PID=$!
    for _ in $(seq 1 30); do
        curl -s -o /dev/null "http://127.0.0.1:$STUB_PORT/" && break
        sleep 1
    done
    export Register__BaseURL="http://127.0.0.1:$STUB_PORT/"
}

stop_started() {
    [ -n "$STUB_PID" ] && kill "$STUB_PID" 2>/dev/null
    if [ -n "$DB_STARTED" ]; then
        mariadb-admin --no-defaults --socket="$DB_SOCK" -uroot shutdown >/dev/null 2>&1
    fi
}
