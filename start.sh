#!/usr/bin/env bash
# Builds FileOnService and starts it under Mono with the server stand-in (stubs/StormServer) on
# stubs/data.json, or on the data file given; the stand-in stops when the program exits.
set -e
root=$(cd "$(dirname "$0")" && pwd)
dotnet build "$root/FileOnService.sln" -nologo -v q
export MONO_IOMAP=all PATH="$root/stubs:$PATH"
mono "$root/stubs/StormServer/bin/Debug/net48/StormServer.exe" "$(realpath "${1:-$root/stubs/data.json}")" &
server=$!
trap 'kill $server' EXIT
cd "$root/src/bin/Debug/net48"
mono FileOnService.exe
