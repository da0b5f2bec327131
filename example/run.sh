#!/usr/bin/env bash
# Serves the stand-in update server (stubs/server) on 127.0.0.1:8765, then starts the example
# with the save folder given (example/save when none is).
cd "$(dirname "$0")/.." || exit 1
python3 -m http.server --bind 127.0.0.1 8765 --directory stubs/server >/dev/null 2>&1 &
server=$!
trap 'kill $server' EXIT
sleep 1
dotnet run --project example -- "${1:-example/save}"
