#!/usr/bin/env bash
# Buduje wszystko i uruchamia testy pod Mono (usługa uruchomiona przez host/start.sh).
set -e
cd "$(dirname "$0")/.."
bash host/build.sh
console=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
set +e
MONO_IOMAP=all mono "$console" tests/bin/ePracownik.Tests.dll -xml .run/tests.xml -noshadow | tee .run/tests.log
rc=${PIPESTATUS[0]}
python3 - <<'PY'
import xml.etree.ElementTree as E
a = E.parse('.run/tests.xml').getroot().find('assembly')
print(f"{int(a.get('passed'))} passed, {int(a.get('failed')) + int(a.get('errors'))} failed, {a.get('skipped')} skipped")
PY
exit $rc
