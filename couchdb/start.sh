#!/usr/bin/env bash
# Starts an in-memory CouchDB stand-in (pouchdb-server) on 127.0.0.1:5984 with
# the databases and design documents SelvaTro expects.
# Usage: bash couchdb/start.sh        (last stdout line: the server PID)
# The PID is also written to $COUCH_PID_FILE (default: <scratch dir>/pid).
# Stop it with: kill <PID>
set -euo pipefail

here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
url=http://127.0.0.1:5984
auth=USERNAME:PASSWORD
say() { echo "couchdb: $*" >&2; }

if curl -s -o /dev/null "$url/"; then
  say "something already answers on $url; stop it first"; exit 1
fi

if [ ! -x "$here/node_modules/.bin/pouchdb-server" ]; then
  say "installing pouchdb-server"
  (cd "$here" && npm ci --omit=optional --no-audit --no-fund --loglevel=error > /dev/null)
fi

# The server rewrites its config (hashes the password) and writes log.txt:
# keep both in a scratch dir so the checkout stays clean.
scratch="$(mktemp -d "${TMPDIR:-/tmp}/couchdb.XXXXXX")"
node -e 'const c = require(process.argv[1]); c.log = {file: process.argv[2]}; console.log(JSON.stringify(c))' \
  "$here/config.json" "$scratch/log.txt" > "$scratch/config.json"

cd "$scratch"
node -r "$here/couchdb-like.js" "$here/node_modules/.bin/pouchdb-server" --in-memory --port 5984 --host 127.0.0.1 \
  -n -c "$scratch/config.json" > "$scratch/server.out" 2>&1 < /dev/null &
pid=$!
pid_file="${COUCH_PID_FILE:-$scratch/pid}"
echo "$pid" > "$pid_file"
say "pouchdb-server pid $pid, logs in $scratch"

for _ in $(seq 120); do
  curl -s -o /dev/null -u "$auth" "$url/" && break
  if ! kill -0 "$pid" 2>/dev/null; then
    say "server exited:"; cat "$scratch/server.out" >&2; exit 1
  fi
  sleep 0.5
done
if ! curl -s -o /dev/null -u "$auth" "$url/"; then
  say "no answer after 60 s"; kill "$pid"; exit 1
fi

put() { # put PATH [JSON-FILE]: PUT with admin auth, fail on an HTTP error
  curl -sS -f -o /dev/null -u "$auth" -X PUT -H 'Content-Type: application/json' \
    ${2:+--data-binary "@$2"} "$url/$1" || { say "PUT $1 failed"; kill "$pid"; exit 1; }
}
for db in inkzone_sliced_jobs inkzone-prepress inkzone-prepress-2 inkzone-commands inkzone-calibration-curves; do
  put "$db"
done
for f in "$here"/inkzone-*.json; do  # file name = db name, the JSON holds _id
  db="$(basename "$f" .json)"
  id="$(node -p 'require(process.argv[1])._id' "$f")"
  put "$db/$id" "$f"
done

say "ready on $url"
echo "$pid"
