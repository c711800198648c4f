#!/usr/bin/env bash
# Builds the modem-line LD_PRELOAD library beside this script.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o libmodemlines.so modemlines.c -ldl
