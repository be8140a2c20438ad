#!/usr/bin/env bash
# Buduje wszystko, uruchamia zastępcze serwery i usługę ze świeżą bazą (jak host/start.sh, zastępując
# już uruchomione), uruchamia testy pod Mono i zatrzymuje to, co uruchomił; kończy się kodem testów.
set -e
cd "$(dirname "$0")/.."
bash host/stop.sh
trap 'bash host/stop.sh' EXIT
bash host/start.sh || { cat .run/*.log; exit 1; }
console=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
rm -f .run/tests.xml
set +e
MONO_IOMAP=all mono "$console" tests/bin/ePracownik.Tests.dll -xml .run/tests.xml -noshadow | tee .run/tests.log
rc=${PIPESTATUS[0]}
python3 - <<'PY'
import xml.etree.ElementTree as E
a = E.parse('.run/tests.xml').getroot().find('assembly')
print(f"{int(a.get('passed'))} passed, {int(a.get('failed')) + int(a.get('errors'))} failed, {a.get('skipped')} skipped")
PY
exit $rc
