#!/usr/bin/env bash
# Builds and starts the program with two SQL Server stand-ins (source and target) on 127.0.0.1.
set -euo pipefail
cd "$(dirname "$0")"
SOURCE_PORT=${SOURCE_PORT:-14331}
TARGET_PORT=${TARGET_PORT:-14332}
SOURCE_VERSION=${SOURCE_VERSION:-15.0.2000.5}
TARGET_VERSION=${TARGET_VERSION:-15.0.2000.5}
dotnet build -v q stubs/SqlServer/SqlServer.csproj -c Release
dotnet build -v q src/SQLPermissionsExtractor.csproj
server=stubs/SqlServer/bin/Release/net48/SqlServer.exe
mono $server --port "$SOURCE_PORT" --version "$SOURCE_VERSION" --seed stubs/SqlServer/source.sql &
mono $server --port "$TARGET_PORT" --version "$TARGET_VERSION" --seed stubs/SqlServer/target.sql &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
export MONO_IOMAP=all LOCALAPPDATA=${LOCALAPPDATA:-$PWD/.localappdata} PATH="$PWD/stubs/browser:$PATH"
# Mono takes LocalApplicationData, where the servers file lives, from XDG_DATA_HOME.
export XDG_DATA_HOME=$LOCALAPPDATA
mkdir -p "$LOCALAPPDATA"
if [ -n "${DISPLAY:-}" ]; then
    mono src/bin/Debug/net48/SQLPermissionsExtractor.exe
else
    xvfb-run -a mono src/bin/Debug/net48/SQLPermissionsExtractor.exe
fi
