#!/usr/bin/env bash
# Tries the program without the exchange: starts the exchange stand-in (stubs/BinanceStub) on
# 127.0.0.1 and the program with settings pointed at it. PORT and PACE (ms per candle) may be set.
set -euo pipefail
cd "$(dirname "$0")/.."
port=${PORT:-8990}
dotnet build stubs/BinanceStub -c Release -v q -nologo
dotnet build src -c Release -v q -nologo
try=stubs/BinanceStub/bin/try
rm -rf "$try" && mkdir -p "$try" && cp -r src/bin/Release/net48/. "$try"
sed -e "s#https://api.binance.com#http://127.0.0.1:$port#; s#https://fapi.binance.com#http://127.0.0.1:$port#" \
    -e 's#key="ApiKey" value=""#key="ApiKey" value="stub-key"#; s#key="ApiSecret" value=""#key="ApiSecret" value="stub-secret"#' \
    src/App.config > "$try/MultiStrategy.exe.config"
mono stubs/BinanceStub/bin/Release/net48/BinanceStub.exe "$port" stub-key stub-secret "${PACE:-10000}" &
stub=$!
trap 'kill $stub' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.2; done
cd "$try" && MONO_IOMAP=all mono MultiStrategy.exe
