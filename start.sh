#!/usr/bin/env bash
# Builds when needed, starts the server stand-in (stubs/Servers) and runs the game under Mono.
# Arguments go to the game (width height sound fullscreen); default: 800 600 true true.
set -e
root=$(cd "$(dirname "$0")" && pwd)
out=$root/src/Soldavia/bin/Debug/net48
servers=$root/stubs/Servers/bin/Debug/net48/Servers.exe
cd "$root"
if [ ! -f "$out/Soldavia.exe" ] || [ ! -f "$servers" ] ||
   [ -n "$(find src stubs Directory.Build.props -newer "$out/Soldavia.exe" -type f -not -path '*/bin/*' -not -path '*/obj/*' | head -1)" ]; then
    dotnet build src/Soldavia/Soldavia.csproj -nologo -v q
    dotnet build stubs/Servers/Servers.csproj -nologo -v q
fi
hosts="www.google.com login.example scores.example"
for h in $hosts; do
    grep -Eq "^127\.0\.0\.1\s(.*\s)?$h(\s|$)" /etc/hosts || missing=1
done
if [ -n "$missing" ]; then
    if [ "$(id -u)" = 0 ]; then
        echo "start.sh: adding '127.0.0.1 $hosts' to /etc/hosts so the game reaches the server stand-in"
        echo "127.0.0.1 $hosts" >> /etc/hosts
    else
        echo "start.sh: /etc/hosts doesn't map $hosts to 127.0.0.1 (run as root to add it); the game will play offline"
    fi
fi
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait' EXIT
mono "$servers" 80 "$root/stubs/Servers/accounts.txt" &
pids+=($!)
if [ -z "$DISPLAY" ]; then
    echo "start.sh: no DISPLAY, starting Xvfb :99"
    Xvfb :99 -screen 0 1024x768x24 &
    pids+=($!)
    export DISPLAY=:99
    sleep 1
fi
args=("$@")
[ $# -gt 0 ] || args=(800 600 true true)
cd "$out"
MONO_TRACE_LISTENER=Console.Out MONO_IOMAP=all mono Soldavia.exe "${args[@]}"
