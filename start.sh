#!/bin/sh
# Starts the stand-in server (stubs/server.py) on 127.0.0.1:8642 when it is not running,
# then AccessFavorites from its install folder, with the code's URLs reaching that server.
cd "$(dirname "$0")"
PORT=8642
if ! python3 -c "import socket; socket.create_connection(('127.0.0.1', $PORT)).close()" 2>/dev/null; then
	nohup python3 stubs/server.py $PORT .local/server > .local/server.log 2>&1 &
	sleep 1
fi
export MONO_IOMAP=all MONO_REGISTRY_PATH=$PWD/.local/registry http_proxy=http://127.0.0.1:$PORT
cd src/bin/Debug/net48 && exec mono AccessFavorites.exe
