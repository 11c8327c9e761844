#!/usr/bin/env bash
# Starts the launcher as its users run it: builds, starts the back-end and mail stand-ins on
# data/server, then the host under Xvfb and the zither stand-in, reading typed commands.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Launcher.slnx -v q -nologo >/dev/null
bash stubs/Server/cert.sh
mono stubs/Server/bin/Debug/Server.exe data/server > data-server.log 2>&1 &
server=$!
trap 'kill $server' EXIT
sleep 2
xvfb-run -a stubs/guzheng/run mono example/bin/Debug/Host.exe . data/player
