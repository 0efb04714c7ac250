#!/usr/bin/env bash
# Installs what the build, the tests and the start need, then builds everything.
set -euo pipefail
cd "$(dirname "$0")"
PACKAGES="mono-complete xvfb xauth libspeex1 python3 gcc chromium"
if ! dpkg -s $PACKAGES >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $PACKAGES >/dev/null
fi
dotnet build Backend.sln -nologo -v q
for dir in AndroipWinApp/bin/Debug/net48 Tests/bin/Debug/net48; do
  gcc -shared -fPIC -O2 -o $dir/libwinmm.so stubs/winmm/winmm.c -lpthread -ldl
done
