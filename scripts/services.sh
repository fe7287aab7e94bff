#!/usr/bin/env bash
# Starts what BXD needs on this machine, each only when it is not up yet:
#  - a MariaDB of its own standing in for SQL Server (data under .data/, schema, procedures and
#    base data from db/ loaded on first start);
#  - the head-office sync stand-in (stubs/SyncService) on the port of the URL in 参数表 '1001';
#  - cupsd with a CUPS-PDF queue as the default printer, standing in for the printer.
# With --test the MariaDB is the tests' own: another port, and fresh data every time.
set -eu
top=$(cd "$(dirname "$0")/.." && pwd)
if [ "${1:-}" = --test ]; then
  port=3308; dir=$top/.data/mariadb-test
  [ -f "$dir/mysqld.pid" ] && kill "$(cat "$dir/mysqld.pid")" 2>/dev/null && sleep 2
  rm -rf "$dir"
else
  port=3307; dir=$top/.data/mariadb
fi
sock=$dir/mysqld.sock
ping() { mariadb-admin --socket="$sock" -uroot ping >/dev/null 2>&1; }
if ! ping; then
  mkdir -p "$dir"
  [ -d "$dir/data" ] || mariadb-install-db --user=root --datadir="$dir/data" --auth-root-authentication-method=normal >"$dir/install.log" 2>&1
  mariadbd --user=root --datadir="$dir/data" --port=$port --bind-address=127.0.0.1 --socket="$sock" \
    --pid-file="$dir/mysqld.pid" --log-error="$dir/error.log" --lower_case_table_names=1 \
    --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci >/dev/null 2>&1 &
  for _ in $(seq 60); do ping && break; sleep 0.5; done
  ping || { echo "MariaDB did not start, see $dir/error.log"; exit 1; }
fi
if [ ! -f "$dir/loaded" ]; then
  mariadb --socket="$sock" -uroot -e "create user if not exists bxd@'127.0.0.1' identified by 'bxd'; grant all on *.* to bxd@'127.0.0.1'"
  for f in schema procedures data; do mariadb --socket="$sock" -uroot --default-character-set=utf8mb4 < "$top/db/$f.sql"; done
  touch "$dir/loaded"
fi

url=$(grep -o "http://127.0.0.1:[0-9]*/" "$top/db/data.sql")
sync_port=${url##*:}; sync_port=${sync_port%/}
if ! (exec 3<>"/dev/tcp/127.0.0.1/$sync_port") 2>/dev/null; then
  exe=$top/stubs/SyncService/bin/Debug/net48/SyncService.exe
  [ -f "$exe" ] || dotnet build "$top/stubs/SyncService/SyncService.csproj" >/dev/null
  mkdir -p "$top/.data/sync"
  nohup mono "$exe" "$url" "$top/.data/sync" >"$top/.data/sync.log" 2>&1 &
  for _ in $(seq 40); do (exec 3<>"/dev/tcp/127.0.0.1/$sync_port") 2>/dev/null && break; sleep 0.5; done
fi

if ! lpstat -r 2>/dev/null | grep -q "is running"; then
  cupsd
  for _ in $(seq 20); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.5; done
fi
if ! lpstat -d 2>/dev/null | grep -q "PDF"; then
  lpadmin -p PDF -E -v cups-pdf:/ -m "$(lpinfo -m | grep -i cups-pdf | head -n 1 | cut -d' ' -f1)"
  lpadmin -d PDF
fi
