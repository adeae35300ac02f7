#!/bin/sh
# Stand-in for BGC's FTP server: a real FTP server (Debian's python3-pyftpdlib) on
# 127.0.0.1:2121 with the login of src/App.config; uploads land in the folder given (or
# /tmp/transport/ftp).
dir="${1:-/tmp/transport/ftp}"
mkdir -p "$dir"
exec /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -w -u bgc -P secret -d "$dir"
