#!/usr/bin/env bash
# Starts the runtime headless on this machine: builds it, starts the stand-ins the shipped configuration
# needs (the Hirata load port LP3 at the far end of a pty pair made by socat), then runs stubs/RtHost
# until Enter or end of input. An optional argument gives the host port.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build stubs/RtHost -v q -nologo >/dev/null
dotnet build stubs/HirataSim -v q -nologo >/dev/null
socat pty,raw,echo=0,link=/tmp/efem-lp3 pty,raw,echo=0,link=/tmp/efem-lp3-sim 2>/dev/null &
socat_pid=$!
for _ in $(seq 50); do [ -e /tmp/efem-lp3-sim ] && break; sleep 0.1; done
mono stubs/HirataSim/bin/Debug/net48/HirataSim.exe /tmp/efem-lp3-sim > /tmp/efem-lp3-sim.log 2>&1 &
sim_pid=$!
trap 'kill $sim_pid $socat_pid 2>/dev/null' EXIT
cd stubs/RtHost/bin/Debug/net48
MONO_IOMAP=all mono RtHost.exe "$@"
