#!/usr/bin/env bash
# Buduje usługę, zastępcze serwery i testy.
set -e
cd "$(dirname "$0")/.."
[ -d stubs/Swashbuckle/node_modules/swagger-ui-dist ] || SCARF_ANALYTICS=false npm install --prefix stubs/Swashbuckle --ignore-scripts --no-package-lock --no-audit --no-fund
make -s -C stubs/R2PApi
dotnet build --disable-build-servers -v q -nologo tests/ePracownik.Tests.csproj
