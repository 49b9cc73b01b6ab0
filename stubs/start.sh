#!/usr/bin/env bash
# Starts IXRORA with the stand-ins for its hosts: the cloud (stubs/CloudStandIn, https://localhost:5443), the
# ventilation unit (stubs/DeviceSimulator, a serial port under /dev/serial/by-id; run as root) and the MAUI
# platform (stubs/MauiHost), which serves the app at http://127.0.0.1:<port>/ for a browser.
# Usage: stubs/start.sh [port]   (default 5080; Ctrl+C ends it and its stand-ins)
set -e
cd "$(dirname "$0")/.."
port=${1:-5080}
for project in CloudStandIn DeviceSimulator MauiHost; do dotnet build "stubs/$project" -nologo -v q; done
trap 'kill $(jobs -p) 2> /dev/null' EXIT
(cd stubs/CloudStandIn/bin/Debug/net10.0 && exec dotnet CloudStandIn.dll) &
dotnet stubs/DeviceSimulator/bin/Debug/net10.0/DeviceSimulator.dll &
echo "IXRORA: open http://127.0.0.1:$port/ in Chromium"
PATH="$PWD/stubs/bin:$PATH" dotnet stubs/MauiHost/bin/Debug/net10.0/MauiHost.dll "$port"
