#!/usr/bin/env bash
# Builds and runs the project under Mono.
#   ./run.sh test      build everything and run all tests
#   ./run.sh console   start the Ralbelix replacement server, run the console program, stop the server
#   ./run.sh front     start the Ralbelix replacement server and the front runner with the plug-in;
#                      the server stops when the runner quits
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

if ! command -v mono >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete
fi

PORT=8765  # the port that the shipped configs name
bin() { echo "$1/bin/Debug/net48"; }

start_server() {
  mono "$(bin stubs/RalbelixServer)/RalbelixServer.exe" "$PORT" "$(pwd)/stubs/RalbelixServer/ralbelix-data.json" \
    > "${TMPDIR:-/tmp}/ralbelix-server.log" 2>&1 &
  SERVER=$!
  trap 'kill $SERVER 2>/dev/null || true' EXIT
  for _ in $(seq 50); do
    grep -q listening "${TMPDIR:-/tmp}/ralbelix-server.log" 2>/dev/null && return
    sleep 0.2
  done
}

case "${1:-test}" in
  test)
    dotnet test Ralbelix.slnx
    ;;
  console)
    dotnet build Ralbelix.slnx -v q
    start_server
    echo | mono "$(bin braratro.Ralbelix.Client.Api.Console)/braratro.Ralbelix.Client.Api.Console.exe"
    echo "--- server ---"; cat "${TMPDIR:-/tmp}/ralbelix-server.log"
    ;;
  front)
    dotnet build Ralbelix.slnx -v q
    start_server
    echo "server log: ${TMPDIR:-/tmp}/ralbelix-server.log"
    mono "$(bin stubs/Resto.Front.Api/FrontRunner)/FrontRunner.exe" \
      "$(bin braratro.Ralbelix.Client.Api)/braratro.Ralbelix.Client.Api.dll" \
      "$(pwd)/stubs/Resto.Front.Api/FrontRunner/front-data.json" "$(pwd)/run/storage" "$(pwd)/run/front.log"
    ;;
  *)
    echo "usage: $0 [test|console|front]" >&2; exit 2
    ;;
esac
