#!/usr/bin/env bash
# Starts the back-end stand-in (stubs/ApiServer) and the console phone (stubs/Phone) with FenreTia on it.
# Extra arguments go to the phone (see README). Commands are read from stdin: type them, or pipe a file in.
set -euo pipefail
cd "$(dirname "$0")"
PORT="${FENRETIA_PORT:-5080}"
dotnet build FenreTia.sln -v q -nologo > /dev/null
mkdir -p .phone-data
dotnet stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll --port "$PORT" > .phone-data/server.log 2>&1 &
SERVER=$!
trap 'kill $SERVER 2> /dev/null' EXIT
for _ in $(seq 50); do
	(echo > "/dev/tcp/127.0.0.1/$PORT") 2> /dev/null && break
	sleep 0.2
done
dotnet example/bin/Debug/net10.0/Example.dll --api "http://127.0.0.1:$PORT/" "$@"
