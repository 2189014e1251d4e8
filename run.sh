#!/usr/bin/env bash
# ./run.sh test   installs what is missing, builds every project and runs the tests
# ./run.sh start  builds and starts the site (the CMS stand-in) with the connector
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

install() {
  if ! command -v mono >/dev/null || ! command -v sqlite3 >/dev/null || [ ! -d /usr/lib/mono/4.5/Facades ] || ! dpkg -s ca-certificates-mono >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete ca-certificates-mono sqlite3 openssl >/dev/null
  fi
  dotnet restore Lanvodex.sln
}

case "${1:-test}" in
  test)
    install
    dotnet build Lanvodex.sln --no-restore
    dotnet test tests/Lanvodex.Tests/Lanvodex.Tests.csproj --no-build
    ;;
  start)
    install
    dotnet build Lanvodex.sln --no-restore
    ;;
  *) echo "usage: $0 test|start"; exit 2 ;;
esac
