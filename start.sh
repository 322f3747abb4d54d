#!/usr/bin/env bash
# Starts the stand-in servers in the background and the service in the foreground; Ctrl+C stops
# both. Addresses: appsettings.json of each project.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build CloudDrive.sln -v q -nologo
dotnet run --no-build --project stubs/StandInServers &
standins=$!
trap 'kill $standins 2>/dev/null' EXIT
dotnet run --no-build --project 002_CloudDriveService/src
