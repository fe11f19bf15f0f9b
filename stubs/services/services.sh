#!/usr/bin/env bash
# Starts and stops the stand-in web services (services.py): maps their host names to 127.0.0.1, makes a
# local test certificate authority and a certificate for those names, and makes the machine and Mono trust it.
# Usage (as root): services.sh start|stop|status. Data in $SERVICES_DATA (default /tmp/syrevex-services).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
state=/var/lib/syrevex-services
tls="$state/tls"
pidfile="$state/services.pid"
export SERVICES_DATA="${SERVICES_DATA:-/tmp/syrevex-services}" SERVICES_TLS="$tls"

running() { [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; }

stop() {
	if running; then
		kill "$(cat "$pidfile")"
		for _ in $(seq 50); do running || break; sleep 0.1; done
	fi
	rm -f "$pidfile"
}

hosts_file() {
	local names="$1" rest
	rest="$(sed '/^# syrevex-services begin$/,/^# syrevex-services end$/d' /etc/hosts)"
	# written in place: /etc/hosts may be a mount point
	printf '%s\n# syrevex-services begin\n127.0.0.1 %s\n# syrevex-services end\n' "$rest" "$names" > /etc/hosts
}

certificates() {
	local names="$1" san
	mkdir -p "$tls"
	if [ ! -f "$tls/ca.crt" ]; then
		openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -subj "/CN=Syrevex Services Test CA" \
			-addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
			-keyout "$tls/ca.key" -out "$tls/ca.crt" 2>/dev/null
		rm -f "$tls/server.crt"
	fi
	if [ ! -f "$tls/server.crt" ] || [ "$(cat "$tls/hosts" 2>/dev/null)" != "$names" ]; then
		san="$(printf 'DNS:%s,' $names)"
		openssl req -newkey rsa:2048 -nodes -subj "/CN=${names%% *}" -keyout "$tls/server.key" -out "$tls/server.csr" 2>/dev/null
		printf 'subjectAltName=%s\nbasicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n' \
			"${san%,}" > "$tls/server.ext"
		openssl x509 -req -in "$tls/server.csr" -CA "$tls/ca.crt" -CAkey "$tls/ca.key" -CAcreateserial -days 800 -sha256 \
			-extfile "$tls/server.ext" -out "$tls/server.crt" 2>/dev/null
		echo "$names" > "$tls/hosts"
	fi
	local ca=/usr/local/share/ca-certificates/syrevex-services-test-ca.crt
	if ! cmp -s "$tls/ca.crt" "$ca"; then
		cp "$tls/ca.crt" "$ca"
		update-ca-certificates >/dev/null 2>&1
		cert-sync --quiet /etc/ssl/certs/ca-certificates.crt >/dev/null
	fi
	# Mono's per-user store under this HOME ($HOME/.config/.mono): once per CA and HOME
	local mark="$HOME/.config/.mono/syrevex-services-ca.crt"
	if ! cmp -s "$tls/ca.crt" "$mark"; then
		cert-sync --quiet --user /etc/ssl/certs/ca-certificates.crt >/dev/null
		cp "$tls/ca.crt" "$mark"
	fi
}

start() {
	local names
	names="$(python3 "$here/services.py" hosts | tr '\n' ' ')"
	names="${names% }"
	stop
	hosts_file "$names"
	certificates "$names"
	mkdir -p "$SERVICES_DATA"
	nohup python3 "$here/services.py" >> "$SERVICES_DATA/services.log" 2>&1 &
	echo $! > "$pidfile"
	for _ in $(seq 100); do
		if python3 -c 'import socket; [socket.create_connection(("127.0.0.1", p), 1).close() for p in (443, 80)]' 2>/dev/null; then
			running && { echo "services running (pid $(cat "$pidfile")), data in $SERVICES_DATA"; return 0; }
		fi
		running || break
		sleep 0.1
	done
	echo "services did not start; see $SERVICES_DATA/services.log" >&2
	stop
	return 1
}

mkdir -p "$state"
case "${1:-}" in
	start) start ;;
	stop) stop ;;
	status) if running; then echo "running (pid $(cat "$pidfile"))"; else echo "stopped"; exit 1; fi ;;
	*) echo "usage: $0 start|stop|status" >&2; exit 2 ;;
esac
