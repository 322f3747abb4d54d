#!/usr/bin/env bash
# Starts the stand-in servers in the background and the service; Ctrl+C stops them all (a
# restart from the Status dialog keeps them). Addresses: appsettings.json of each project.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build CloudDrive.sln -v q -nologo
trap 'kill 0' INT TERM
dotnet run --no-build --project stubs/StandInServers &
dotnet run --no-build --project 002_CloudDriveService/src
wait
