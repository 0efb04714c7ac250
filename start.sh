#!/usr/bin/env bash
# Builds, starts the stand-in PTT and SQL servers (ports as in Ayar.ini) and the program,
# under Xvfb when no display is set.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
bash build.sh
python3 stubs/ptt_server.py serve 9050 stubs/channels.txt & PTT=$!
python3 stubs/tds_server.py 14330 & TDS=$!
trap 'kill $PTT $TDS' EXIT
sleep 1
cd AndroipWinApp/bin/Debug/net48
mkdir -p c:/TalveRio
export MONO_IOMAP=all PATH="$ROOT/stubs:$PATH"
if [ -n "${DISPLAY:-}" ]; then mono AndroipWinApp.exe; else xvfb-run -a mono AndroipWinApp.exe; fi
