#!/usr/bin/env bash
# The start command: runs the program against the stand-ins for the hosts it needs and can't have here
# (stubs/Backend for its server, stubs/Game for the game, Steam, the join helper, the updater and the desktop opener).
#   xvfb-run -a stubs/start.sh      (or stubs/start.sh on a desktop session)
# It builds the program and the stand-ins, starts the server stand-in on a free 127.0.0.1 port (its HTTPS port is the
# next one), lays out a stand-in game folder, starts the Steam stand-in, puts the stand-in opener first on PATH,
# exports DREADHUNGER_SERVER, runs the program and stops the stand-ins when it exits.
# Settings: DH_STAND_IN_DIR (work folder, default /tmp/dreadhunger-stand-in; opened.log and updater.log land there),
# DH_SERVER_VERSION (the version the server announces; another than the program's 2.4 starts the update job).
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
work=${DH_STAND_IN_DIR:-/tmp/dreadhunger-stand-in}
export DH_STAND_IN_DIR=$work
mkdir -p "$work"
out=bin/Debug/net10.0

for project in src/DreadHunger.csproj stubs/Backend/Backend.csproj stubs/Game/Dhc/Dhc.csproj \
               stubs/Game/Shipping/Shipping.csproj stubs/Game/Steam/Steam.csproj; do
  dotnet build "$root/$project" -nologo -v q -clp:ErrorsOnly
done

pids=()
cleanup() {
  [ -f "$work/game.pids" ] && while read -r pid; do kill "$pid" 2>/dev/null || true; done < "$work/game.pids"
  rm -f "$work/game.pids"
  for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done
}
trap cleanup EXIT

# A free pair of loopback ports for the server stand-in (HTTP, then HTTPS).
port=5080
while (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null || (exec 3<>"/dev/tcp/127.0.0.1/$((port + 1))") 2>/dev/null; do
  port=$((port + 2))
done
dotnet "$root/stubs/Backend/$out/Backend.dll" --port "$port" --https-port "$((port + 1))" \
  ${DH_SERVER_VERSION:+--version "$DH_SERVER_VERSION"} &
pids+=($!)
for _ in $(seq 60); do
  (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
  sleep 0.5
done
export DREADHUNGER_SERVER="http://127.0.0.1:$port/"

# The stand-in game folder: <game>/DreadHunger.exe, the game stand-in in DreadHunger/Binaries/Win64, an empty Paks.
game="$work/game"
export DH_GAME_DIR=$game
shipping="$game/DreadHunger/Binaries/Win64"
mkdir -p "$shipping" "$game/DreadHunger/Content/Paks"
# The files are replaced, not written over, so a game stand-in still running from an earlier start doesn't stop this one.
cp -r --remove-destination "$root/stubs/Game/Shipping/$out/." "$shipping/"
# The .exe the program starts runs the stand-in under the name the program looks for (a copy would run as "….exe").
rm -f "$shipping/DreadHunger-Win64-Shipping.exe"
printf '#!/bin/sh\nexec "$(dirname "$0")/DreadHunger-Win64-Shipping" "$@"\n' > "$shipping/DreadHunger-Win64-Shipping.exe"
chmod +x "$shipping/DreadHunger-Win64-Shipping.exe"
[ -f "$game/DreadHunger.exe" ] || echo "stand-in for the game's launcher" > "$game/DreadHunger.exe"

# Steam: a process named steam with config/loginusers.vdf beside it.
"$root/stubs/Game/Steam/$out/steam" > /dev/null &
pids+=($!)

export PATH="$root/stubs/Game/opener:$PATH"
echo "server stand-in: $DREADHUNGER_SERVER  game folder: $game  work folder: $work"
# The program's own apphost, so the path it hands the updater is the program's.
"$root/src/$out/DreadHunger"
