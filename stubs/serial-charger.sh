#!/bin/sh
# Stand-in for the serial charger (src/Device/SerialCharger.xml) on its serial port: a socat pty
# pair whose program end is PORT, the CommPort in sysconfig.xml (default /tmp/ttyCharger).
# Once the program opens the port, each "$..." line of LINES_FILE, or of standard input when no
# file is given, is sent ending in CRLF, then DELAY seconds pass (default 1). After the last line
# the port stays open until this script is stopped. The program opens the pty only with
# the library built from stubs/ptyioctl.c preloaded (see that file).
# Usage: stubs/serial-charger.sh [PORT] [LINES_FILE]
PORT=${1:-/tmp/ttyCharger}
[ -n "$2" ] && exec <"$2"
export DELAY=${DELAY:-1}
# Run by socat once the pty is opened, writing to the pty and reading this script's input.
export FEED='stdbuf -oL tr -d "\r" | while IFS= read -r sLine || [ -n "$sLine" ]; do
    printf "%s\r\n" "$sLine"; sleep "$DELAY"; done'
exec socat -U PTY,link="$PORT",raw,echo=0,wait-slave SYSTEM:'eval "$FEED"',ignoreeof
