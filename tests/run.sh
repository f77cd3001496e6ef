#!/usr/bin/env bash
# Builds everything and runs the xunit tests under Mono (under Xvfb when there is no display).
set -eo pipefail
cd "$(dirname "$0")/.."
dotnet build Soldavia.slnx -nologo -v q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
cd tests/bin/Debug/net48
run=(mono "$runner" Soldavia.Tests.dll -parallel none -xml results.xml)
[ -n "$DISPLAY" ] || run=(xvfb-run -a -s "-screen 0 1024x768x24" "${run[@]}")
status=0
MONO_IOMAP=all "${run[@]}" || status=$?
python3 - <<'PY'
import xml.etree.ElementTree as E
a = E.parse("results.xml").getroot().find("assembly")
print("%s passed, %s failed" % (a.get("passed"), a.get("failed")))
PY
exit $status
