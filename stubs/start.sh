#!/usr/bin/env bash
# Starts what the library needs on this machine: MariaDB (installed from Debian's packages when
# missing) holding a fresh database CoreConnection loaded from db/schema.sql, and the SQL Server
# stand-in (stubs/SqlServer) in the background. Returns once the stand-in listens.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v mariadbd > /dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server > /dev/null
fi
mariadb-admin ping > /dev/null 2>&1 || service mariadb start > /dev/null
mariadb -e "DROP DATABASE IF EXISTS CoreConnection;
    CREATE DATABASE CoreConnection CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
    CREATE OR REPLACE USER 'scd'@'localhost' IDENTIFIED BY 'scd';
    GRANT ALL ON CoreConnection.* TO 'scd'@'localhost';"
mariadb CoreConnection < db/schema.sql

pkill -f 'SqlServer/bin/.*/SqlServer.dll' || true
dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q -o stubs/SqlServer/bin/out > /dev/null
nohup dotnet stubs/SqlServer/bin/out/SqlServer.dll > /tmp/scd-sqlserver.log 2>&1 &
port=$(sed -n 's/.*key="Port" value="\([0-9]*\)".*/\1/p' stubs/SqlServer/App.config)
for _ in $(seq 100); do
    (echo > "/dev/tcp/127.0.0.1/$port") 2> /dev/null && exit 0
    sleep 0.2
done
echo "The SQL Server stand-in did not start: see /tmp/scd-sqlserver.log" >&2
exit 1
