#!/usr/bin/env bash
# Stand-in for the update server: serves stubs/update (version.xml, a HardWareVersionFile) over
# HTTP on 127.0.0.1:8765, the address that UpdateUrl in garnoTra.exe.config names.
cd "$(dirname "$0")/update" && exec python3 -m http.server "${1:-8765}" --bind 127.0.0.1
