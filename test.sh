#!/usr/bin/env bash
# Installs, builds and runs every test under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
bash build.sh
PACKAGES_DIR=$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: //')
cd Tests/bin/Debug/net48
MONO_IOMAP=all xvfb-run -a mono "$PACKAGES_DIR/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" Tests.dll -parallel none -appdomains denied
