#!/bin/bash
# Builds the library and runs its tests under Mono, with the printers set up and the modem-line
# stand-in preloaded for the serial tests.
set -e
cd "$(dirname "$0")/.."
bash scripts/setup-host.sh
LD_PRELOAD="$PWD/stubs/libptymodem.so" dotnet test tests/EldaRex.Tests
