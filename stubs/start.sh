#!/usr/bin/env bash
# Starts the stand-ins for a try by hand, on loopback, at the addresses of the program's settings:
# the update web service stand-in (ws_standin.py, catalogue.json) and Debian's pyftpdlib FTP
# server serving FOLDER (default: ftp/ beside this script). Ctrl-C stops both.
here=$(cd "$(dirname "$0")" && pwd)
/usr/bin/python3 "$here/ws_standin.py" --port 8734 --catalogue "$here/catalogue.json" &
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -d "${1:-$here/ftp}" \
  -u lanvavex -P FTP_PASSWORD_PLACEHOLDER &
trap 'kill $(jobs -p)' EXIT
wait
