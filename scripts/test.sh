#!/usr/bin/env bash
# Builds everything and runs the tests against their own MariaDB (fresh data), the sync stand-in
# and the PDF printer, under Xvfb.
set -eu
cd "$(dirname "$0")/.."
dotnet build BXD.slnx
bash scripts/services.sh --test
MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test BXD.slnx --no-build "$@"
