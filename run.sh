#!/usr/bin/env bash
# Starts the game against the backend stand-in: builds stubs/Server, starts it in the background on SERVER_PORT
# (default 5080), runs the game (Player, with its arguments) with BACKEND_URL pointing at it, and stops the server when
# the game ends. SERVER_ARGS holds the server's own options (e.g. "--devmsg FILE").
set -euo pipefail
cd "$(dirname "$0")"
PORT="${SERVER_PORT:-5080}"
dotnet build stubs/Server/Server.csproj -nologo -v quiet
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --port "$PORT" ${SERVER_ARGS:-} &
SERVER_PID=$!
trap 'kill "$SERVER_PID" 2>/dev/null || true' EXIT
for _ in $(seq 50); do
    (exec 3<>"/dev/tcp/localhost/$PORT") 2>/dev/null && break
    sleep 0.2
done
BACKEND_URL="http://localhost:$PORT" dotnet run --project Player -- "$@"
