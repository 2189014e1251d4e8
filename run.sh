#!/usr/bin/env bash
# ./run.sh test   installs what is missing, builds every project, starts the servers and runs the tests
# ./run.sh start  builds and starts the site (the CMS stand-in) with the connector and the cloud stand-in in the
#                 background (logs and pids in .run/; no Ctrl-C needed), prints their URLs
# ./run.sh stop   stops them (start stops a running pair first)
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
site_port=${LANVODEX_SITE_PORT:-5080} cloud_port=${LANVODEX_CLOUD_PORT:-5443} run=${LANVODEX_RUN:-.run}

install() {
  if ! command -v mono >/dev/null || ! command -v sqlite3 >/dev/null || [ ! -d /usr/lib/mono/4.5/Facades ] || ! dpkg -s ca-certificates-mono >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete ca-certificates-mono sqlite3 openssl >/dev/null
  fi
  dotnet restore Lanvodex.sln
}

stop() {
  for name in site cloud; do
    if [ -f "$run/$name.pid" ]; then
      pid=$(cat "$run/$name.pid")
      kill "$pid" 2>/dev/null || true
      for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
      rm -f "$run/$name.pid"
    fi
  done
}

ports() { # copies $1 to $2 with the default ports 5080/5443 replaced by the chosen ones
  sed "s|localhost:5080|localhost:$site_port|g; s|localhost:5443|localhost:$cloud_port|g" "$1" > "$2"
}

site() {
  local root=$run/site
  rm -rf "$root/bin" "$root/App_Config" "$root/sitecore modules" "$root/App_Data/items"
  mkdir -p "$root/bin" "$root/App_Config/Include" "$root/sitecore modules/Shell" "$root/App_Data/items/master" "$root/App_Data/items/core" "$root/temp"
  for d in 00*/bin/Debug/net48 stubs/SitecoreHost/bin/Debug/net48; do cp "$d"/*.dll "$root/bin/"; done
  cp stubs/SitecoreHost/bin/Debug/net48/SitecoreHost.exe "$root/bin/"
  sed "s|@WEBROOT@|$PWD/$root|" stubs/SitecoreHost/Web.config > "$root/Web.config"
  cp 00*/App_Config/Include/*.config "$root/App_Config/Include/"
  ports "stubs/SitecoreHost/App_Config/zz.Host.config" "$root/App_Config/Include/zz.Host.config"
  cp -r "003_LanvodexConnector/sitecore modules/Shell/Lanvodex.Connector" "$root/sitecore modules/Shell/"
  ln -s Shell "$root/sitecore modules/shell"
  shopt -s nullglob
  for db in master core; do
    for f in 00*/Items/$db/*.xml stubs/SitecoreHost/Data/$db/*.xml; do ports "$f" "$root/App_Data/items/$db/${f%%/*}_${f##*/}"; done
  done
  cp stubs/SitecoreHost/Data/users.xml "$root/App_Data/"
  mkdir -p "$root/App_Data/packages" && cp 003_LanvodexConnector/App_Data/packages/*.xml "$root/App_Data/packages/"
  [ -f "$root/App_Data/Lanvodex.db" ] || sqlite3 "$root/App_Data/Lanvodex.db" < 003_LanvodexConnector/Database/TranslationQueue.sql
}

wait_for() {
  for _ in $(seq 120); do curl -sk -o /dev/null "$1" && return; sleep 0.5; done
  echo "$2 did not answer at $1; see $run/$2.log" >&2; exit 1
}

start() {
  install
  dotnet build Lanvodex.sln --no-restore
  dotnet build stubs/LanvodexServer/LanvodexServer.csproj
  stop
  site
  stubs/LanvodexServer/tls.sh "$PWD/.run/tls"
  LANVODEX_PORT=$cloud_port LANVODEX_CERT=.run/tls/cert.pem LANVODEX_KEY=.run/tls/key.pem OPENSSL_CONF=$PWD/.run/tls/openssl.cnf \
    nohup dotnet stubs/LanvodexServer/bin/Debug/net10.0/LanvodexServer.dll > $run/cloud.log 2>&1 &
  echo $! > $run/cloud.pid
  nohup mono $run/site/bin/SitecoreHost.exe $run/site "http://localhost:$site_port/" > $run/site.log 2>&1 &
  echo $! > $run/site.pid
  wait_for "https://localhost:$cloud_port/" cloud
  wait_for "http://localhost:$site_port/" site
  echo "site:  http://localhost:$site_port/  (users sitecore\\admin:admin, sitecore\\client:client; log $run/site.log)"
  echo "cloud: https://localhost:$cloud_port/  (log $run/cloud.log)"
  echo "stop:  $0 stop"
}

case "${1:-test}" in
  test)
    start
    trap stop EXIT
    LANVODEX_SITE_URL=http://localhost:$site_port LANVODEX_CLOUD_URL=https://localhost:$cloud_port LANVODEX_RUN=$run \
      dotnet test tests/Lanvodex.Tests/Lanvodex.Tests.csproj --no-build
    ;;
  start) start ;;
  stop) stop ;;
  *) echo "usage: $0 test|start|stop   (start runs both servers in the background; stop ends them)"; exit 2 ;;
esac
