#!/usr/bin/env bash
# Starts the runtime headless on this machine: builds it, starts the stand-ins the shipped configuration
# needs, then runs stubs/RtHost until Enter or end of input.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build stubs/RtHost -v q -nologo >/dev/null
cd stubs/RtHost/bin/Debug/net48
MONO_IOMAP=all exec mono RtHost.exe "$@"
