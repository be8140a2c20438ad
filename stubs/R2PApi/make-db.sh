#!/bin/sh
# Stand-in helper for the payroll library: fresh copies of its databases and ini in DEST.
# Usage: make-db.sh DEST   -> DEST/r2p.ini, DEST/program.db, DEST/dane1.db, DEST/dane2.db
set -e
here=$(cd "$(dirname "$0")" && pwd)
dest=${1:?usage: make-db.sh DEST}
[ -x "$here/mkdb" ] || make -s -C "$here" mkdb
mkdir -p "$dest"
"$here/mkdb" "$dest/program.db" "$here/program.sql"
"$here/mkdb" "$dest/dane1.db" "$here/firma.sql" "$here/dane1.sql"
"$here/mkdb" "$dest/dane2.db" "$here/firma.sql" "$here/dane2.sql"
printf '[Baza]\nProgram=program.db\n\n[Firmy]\n1=dane1.db\n2=dane2.db\n' > "$dest/r2p.ini"
