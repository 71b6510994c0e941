#!/usr/bin/env bash
# Starts the SMCommon example under Mono with its stand-ins, as root, inside network and mount
# namespaces of its own: only 127.0.0.1 answers there and the default route is on loopback, so the
# LAN-host monitor sweeps 127.0.0.1-255 and never the real network. Its own hosts file names each
# 127.0.0.N (Mono's Ping looks every address up) and no DNS server is asked. 90 seconds in, host
# 127.0.0.20 joins, and the sweep after it reports that host. The toaster service stand-in runs in
# the same namespace.
set -euo pipefail
top=$(cd "$(dirname "$0")/../.." && pwd)
dotnet build "$top/SMCommon/example/Example.csproj" -v quiet -nologo
bin="$top/SMCommon/example/bin/Debug/net48"
mkdir -p "$bin/stubs-path"
cp "$top/stubs/netsh/netsh" "$top/stubs/xdg-open/xdg-open" "$bin/stubs-path/"
export PATH="$bin/stubs-path:$PATH"
export MONO_EVENTLOG_TYPE="local:/tmp/talnenia-eventlog"
export TALNENIA_SERVICE_HOST="http://127.0.0.1:48080"
cd "$bin"
seq 1 255 | sed "s/.*/127.0.0.& host-&/" > /tmp/talnenia-example-hosts
exec unshare -n -m bash -c '
	mount --bind /tmp/talnenia-example-hosts /etc/hosts
	mount --bind /dev/null /etc/resolv.conf
	ip link set lo up
	ip addr del 127.0.0.1/8 dev lo
	ip addr add 127.0.0.1/32 dev lo
	ip route add default via 127.0.0.1 dev lo
	mono ToasterService.exe http://127.0.0.1:48080/ < /dev/null > /dev/null &
	service=$!
	(sleep 90; ip addr add 127.0.0.20/32 dev lo) &
	mono Example.exe
	kill $service
'
