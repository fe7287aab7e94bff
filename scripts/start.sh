#!/usr/bin/env bash
# Starts the services and then the program, signed in as the login given (default: App.config's,
# the claimant zhangsan). Needs a display; on a machine without one: xvfb-run -a bash scripts/start.sh
set -eu
cd "$(dirname "$0")/.."
dotnet build BXD.slnx >/dev/null
bash scripts/services.sh
MONO_IOMAP=all exec mono src/bin/Debug/net48/BXD.exe "$@"
