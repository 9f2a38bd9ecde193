#!/usr/bin/env bash
# Starts the program as a user would, with the stand-ins from stubs/: builds everything, puts the
# technician stand-in beside App.exe, runs the stand-in server on the settings file's ServerUrl
# and stops it when the program exits.
set -e
cd "$(dirname "$0")"
dotnet build App.slnx
out=src/bin/Debug/net48
cp stubs/TechnicianTool/bin/Debug/net48/TechnicianTool.exe "$out/Text144"
url=$(sed -n 's/.*"ServerUrl" *: *"\([^"]*\)".*/\1/p' "$out/settings.json")
mono stubs/LicenseServer/bin/Debug/net48/LicenseServer.exe "$url" &
server=$!
trap 'kill $server' EXIT
if [ -n "$DISPLAY" ]; then mono "$out/App.exe"; else xvfb-run -a mono "$out/App.exe"; fi
