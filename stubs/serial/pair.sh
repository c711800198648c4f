#!/usr/bin/env bash
# Stand-in for a null-modem serial cable (com0com's pair): two linked pseudo-terminals,
# named by the arguments (links in the current folder), e.g. `pair.sh COM101 COM102`.
# Runs socat in the foreground; start it with & and stop it with kill.
# Programs that open these ports with Mono's SerialPort need
#   LD_PRELOAD=<this folder>/libmodemlines.so  (built by build.sh)
set -e
a=${1:-COM101}
b=${2:-COM102}
exec socat pty,link="$a",raw,echo=0 pty,link="$b",raw,echo=0
