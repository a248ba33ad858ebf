#!/usr/bin/env bash
# Stand-in for the 10.x ERP database (SQL Server, which cannot be had here): MariaDB in MSSQL mode,
# on 127.0.0.1, port ERP_DB_PORT (13306), data in ERP_DB_DIR (/tmp/erp-db), holding database Ice
# with the tables that BPMsScript maps. Starts it in the background unless it already answers.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dir=${ERP_DB_DIR:-/tmp/erp-db}
port=${ERP_DB_PORT:-13306}
sql=(mariadb --protocol=tcp --host=127.0.0.1 --port="$port" --user=erp)

if ! "${sql[@]}" -e "select 1" >/dev/null 2>&1; then
    if [ ! -d "$dir/data/mysql" ]; then
        mkdir -p "$dir/data"
        mariadb-install-db --no-defaults --user="$(id -un)" --datadir="$dir/data" >"$dir/install.log"
    fi
    mariadbd --no-defaults --user="$(id -un)" --datadir="$dir/data" --socket="$dir/mariadb.sock" \
        --pid-file="$dir/mariadb.pid" --bind-address=127.0.0.1 --port="$port" \
        --sql-mode=MSSQL --skip-grant-tables >"$dir/mariadb.log" 2>&1 &
    for _ in $(seq 60); do
        "${sql[@]}" -e "select 1" >/dev/null 2>&1 && break
        sleep 1
    done
fi
"${sql[@]}" <"$here/schema.sql"
echo "ERP database stand-in answering on 127.0.0.1:$port"
