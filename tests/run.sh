#!/usr/bin/env bash
# Builds SelvaTro and its tests, starts the CouchDB stand-in, runs every test and stops it.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests -nologo -v q
pid=$(bash couchdb/start.sh)
trap 'kill $pid' EXIT
# a scratch HOME: the program's settings live under <Personal>/DI.
# Magick.Native carries its own cairo: preload the system one for libgdiplus (WinForms).
HOME=$(mktemp -d) FONTCONFIG_FILE=/etc/fonts/fonts.conf LD_PRELOAD=libcairo.so.2 \
  xvfb-run -a dotnet test tests --no-build -nologo "$@"
