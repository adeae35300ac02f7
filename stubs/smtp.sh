#!/bin/sh
# Stand-in for the mail server: a real SMTP server (Debian's python3-aiosmtpd) on
# 127.0.0.1:2525 that keeps each message it receives in a mailbox folder (default
# /tmp/transport/mail).
dir="${1:-/tmp/transport/mail}"
mkdir -p "$(dirname "$dir")"
exec /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$dir"
