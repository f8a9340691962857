#!/usr/bin/env bash
# Local servers on 127.0.0.1 for the transfer tests (tests/EinkaufsMonitor.Tests/Transfer), from Debian's packages.
#   bash .ci/servers.sh start   install what is missing, set up users and folders, start the servers, wait for the ports
#   bash .ci/servers.sh stop    stop the servers started here (by their pid files)
# Needs root (apt-get, ports 21/22, a system user, the test CA in the system trust store). Idempotent.
#
# Everything lives under EM_TEST_SERVERS_DIR (default /tmp/em-test-servers); the tests read the same default.
# $DIR/servers.env tells the tests what runs where (KEY=value lines); it exists only while the servers run:
#   FTP     127.0.0.1:21  (python3-pyftpdlib)  EM_FTP_USER / EM_FTP_PASSWORD, root folder EM_FTP_ROOT ($DIR/ftp)
#   SFTP    127.0.0.1:22  (openssh-server)     system user EM_SFTP_USER / EM_SFTP_PASSWORD, login folder EM_SFTP_ROOT ($DIR/sftp)
#           (the WinSCP callers set no port, so FTP and SFTP must be on 21 and 22)
#   IMAP    127.0.0.1:EM_IMAP_PORT (10143), POP3 127.0.0.1:EM_POP3_PORT (10110)  (dovecot-imapd/-pop3d, STARTTLS)
#           mailbox users EM_MAIL_USERS (each its own Maildir under $DIR/mail/<user>), password EM_MAIL_PASSWORD
#   SMTP    127.0.0.1:EM_SMTP_PORT (10025)  (python3-aiosmtpd, STARTTLS required, AUTH EM_SMTP_USER / EM_SMTP_PASSWORD)
#           every received mail is written as one .eml file into EM_SMTP_OUT ($DIR/smtp)
# TLS: a test CA made here ($DIR/tls) signs the certificate for localhost/127.0.0.1 and is put into the system trust
# store (/usr/local/share/ca-certificates/em-test-ca.crt), since the mail code checks certificates the default way,
# revocation included (MailKit): the CA's empty CRL is served on http://127.0.0.1:10080/ca.crl, named in the certificate.
set -euo pipefail

DIR="${EM_TEST_SERVERS_DIR:-/tmp/em-test-servers}"
PY=/usr/bin/python3
FTP_PORT=21 SFTP_PORT=22 IMAP_PORT=10143 POP3_PORT=10110 SMTP_PORT=10025 CRL_PORT=10080
FTP_USER=emftp FTP_PASSWORD=ftp-Pass1
SFTP_USER=emtest SFTP_PASSWORD=sftp-Pass1
MAIL_USERS="imapuser popuser lsuser" MAIL_PASSWORD=mail-Pass1
SMTP_USER=smtpuser SMTP_PASSWORD=smtp-Pass1
CA_SYSTEM=/usr/local/share/ca-certificates/em-test-ca.crt
RUN="$DIR/run"

log() { echo "servers.sh: $*"; }

port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

wait_port() { # name port
  for _ in $(seq 1 100); do port_open "$2" && return 0; sleep 0.1; done
  log "$1 does not answer on port $2"; tail -n 20 "$RUN/$1.log" 2>/dev/null || true; return 1
}

running() { [ -f "$RUN/$1.pid" ] && kill -0 "$(cat "$RUN/$1.pid")" 2>/dev/null; }

install_packages() {
  local missing=()
  for p in python3-pyftpdlib openssh-server dovecot-imapd dovecot-pop3d python3-aiosmtpd openssl ca-certificates; do
    dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q "install ok installed" || missing+=("$p")
  done
  if [ ${#missing[@]} -gt 0 ]; then
    log "installing ${missing[*]}"
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends "${missing[@]}" >/dev/null
  fi
}

make_tls() {
  local t="$DIR/tls"
  mkdir -p "$t"
  if [ ! -s "$t/server.crt" ]; then
    # a new name for each new CA: .NET caches a CRL by its issuer's name
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=EinkaufsMonitor Test CA $(date +%s)-$RANDOM" \
      -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
      -keyout "$t/ca.key" -out "$t/ca.crt" 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout "$t/server.key" -out "$t/server.csr" 2>/dev/null
    printf 'subjectAltName=DNS:localhost,IP:127.0.0.1\nbasicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\ncrlDistributionPoints=URI:http://127.0.0.1:%s/ca.crl\n' "$CRL_PORT" >"$t/server.ext"
    openssl x509 -req -days 825 -in "$t/server.csr" -CA "$t/ca.crt" -CAkey "$t/ca.key" -CAcreateserial \
      -extfile "$t/server.ext" -out "$t/server.crt" 2>/dev/null
    : >"$t/index.txt"; echo 1000 >"$t/crlnumber"
    printf '[ca]\ndefault_ca=em\n[em]\ndatabase=%s/index.txt\ncrlnumber=%s/crlnumber\ndefault_md=sha256\ndefault_crl_days=3650\n' "$t" "$t" >"$t/ca.cnf"
    mkdir -p "$t/pub"
    openssl ca -gencrl -config "$t/ca.cnf" -keyfile "$t/ca.key" -cert "$t/ca.crt" -out "$t/ca.crl.pem" 2>/dev/null
    openssl crl -in "$t/ca.crl.pem" -outform DER -out "$t/pub/ca.crl"
  fi
  if ! cmp -s "$t/ca.crt" "$CA_SYSTEM"; then
    cp "$t/ca.crt" "$CA_SYSTEM"
    update-ca-certificates >/dev/null
  fi
}

make_users_and_folders() {
  mkdir -p "$RUN" "$DIR/ftp" "$DIR/smtp" "$DIR/mail" "$DIR/dovecot"
  if ! id "$SFTP_USER" >/dev/null 2>&1; then
    useradd --system --user-group --no-create-home --home-dir "$DIR/sftp" --shell /usr/sbin/nologin "$SFTP_USER"
  fi
  echo "$SFTP_USER:$SFTP_PASSWORD" | chpasswd
  mkdir -p "$DIR/sftp"
  # the tests (root) write files and folders here; the SFTP user must be able to delete them
  chown "$SFTP_USER:$SFTP_USER" "$DIR/sftp" "$DIR/mail"
  chmod 0777 "$DIR/sftp"
  : >"$DIR/dovecot/users"
  for u in $MAIL_USERS; do echo "$u:{PLAIN}$MAIL_PASSWORD::::::nodelay=yes" >>"$DIR/dovecot/users"; done
}

start_ftp() {
  running ftp && return 0
  cat >"$RUN/ftpd.py" <<'EOF'
import logging, sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer
root, user, password, port = sys.argv[1], sys.argv[2], sys.argv[3], int(sys.argv[4])
logging.basicConfig(level=logging.INFO)
authorizer = DummyAuthorizer()
authorizer.add_user(user, password, root, perm="elradfmwMT")
FTPHandler.authorizer = authorizer
FTPHandler.auth_failed_timeout = 0
FTPServer(("127.0.0.1", port), FTPHandler).serve_forever()
EOF
  setsid "$PY" "$RUN/ftpd.py" "$DIR/ftp" "$FTP_USER" "$FTP_PASSWORD" "$FTP_PORT" >"$RUN/ftp.log" 2>&1 </dev/null &
  echo $! >"$RUN/ftp.pid"
}

start_crl() {
  running crl && return 0
  setsid "$PY" -m http.server "$CRL_PORT" --bind 127.0.0.1 --directory "$DIR/tls/pub" >"$RUN/crl.log" 2>&1 </dev/null &
  echo $! >"$RUN/crl.pid"
}

start_sftp() {
  running sshd && return 0
  [ -s /etc/ssh/ssh_host_ed25519_key ] || ssh-keygen -A >/dev/null
  mkdir -p /run/sshd
  cat >"$RUN/sshd_config" <<EOF
Port $SFTP_PORT
ListenAddress 127.0.0.1
HostKey /etc/ssh/ssh_host_ed25519_key
HostKey /etc/ssh/ssh_host_rsa_key
HostKey /etc/ssh/ssh_host_ecdsa_key
PidFile $RUN/sshd.pid
UsePAM no
PasswordAuthentication yes
KbdInteractiveAuthentication no
PermitRootLogin no
AllowUsers $SFTP_USER
StrictModes no
Subsystem sftp internal-sftp
ForceCommand internal-sftp
EOF
  /usr/sbin/sshd -f "$RUN/sshd_config" -E "$RUN/sshd.log"
  for _ in $(seq 1 50); do [ -s "$RUN/sshd.pid" ] && break; sleep 0.1; done
}

start_dovecot() {
  running dovecot && return 0
  mkdir -p "$DIR/dovecot/run" "$DIR/dovecot/state"
  cat >"$DIR/dovecot/dovecot.conf" <<EOF
protocols = imap pop3
listen = 127.0.0.1
base_dir = $DIR/dovecot/run
state_dir = $DIR/dovecot/state
instance_name = em-test
log_path = $RUN/dovecot.log
ssl = yes
ssl_cert = <$DIR/tls/server.crt
ssl_key = <$DIR/tls/server.key
ssl_dh = </usr/share/dovecot/dh.pem
auth_mechanisms = plain login
# no delay after the tests' failed logins
auth_failure_delay = 0
service anvil {
  unix_listener anvil-auth-penalty {
    mode = 0
  }
}
first_valid_uid = 100
passdb {
  driver = passwd-file
  args = $DIR/dovecot/users
}
userdb {
  driver = static
  args = uid=$SFTP_USER gid=$SFTP_USER home=$DIR/mail/%u
}
mail_location = maildir:~/Maildir
namespace inbox {
  inbox = yes
  separator = /
}
service imap-login {
  inet_listener imap {
    port = $IMAP_PORT
  }
  inet_listener imaps {
    port = 0
  }
}
service pop3-login {
  inet_listener pop3 {
    port = $POP3_PORT
  }
  inet_listener pop3s {
    port = 0
  }
}
EOF
  /usr/sbin/dovecot -c "$DIR/dovecot/dovecot.conf"
  for _ in $(seq 1 50); do [ -s "$DIR/dovecot/run/master.pid" ] && break; sleep 0.1; done
  cp "$DIR/dovecot/run/master.pid" "$RUN/dovecot.pid"
}

start_smtp() {
  running smtp && return 0
  cat >"$RUN/smtpd.py" <<'EOF'
import os, signal, ssl, sys, threading, time, uuid
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult, LoginPassword
out, port, user, password, cert, key = sys.argv[1], int(sys.argv[2]), sys.argv[3], sys.argv[4], sys.argv[5], sys.argv[6]

class Store:
    async def handle_DATA(self, server, session, envelope):
        name = "%d-%s.eml" % (time.time_ns(), uuid.uuid4().hex)
        tmp = os.path.join(out, "." + name)
        with open(tmp, "wb") as f:
            f.write(envelope.original_content or envelope.content)
        os.rename(tmp, os.path.join(out, name))
        return "250 Message accepted"

def authenticate(server, session, envelope, mechanism, auth_data):
    ok = isinstance(auth_data, LoginPassword) and auth_data.login == user.encode() and auth_data.password == password.encode()
    return AuthResult(success=ok, handled=False)

context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
context.load_cert_chain(cert, key)
controller = Controller(Store(), hostname="127.0.0.1", port=port, server_hostname="localhost",
                        tls_context=context, require_starttls=True, authenticator=authenticate,
                        auth_required=True, auth_require_tls=True)
controller.start()
stop = threading.Event()
signal.signal(signal.SIGTERM, lambda *a: stop.set())
signal.signal(signal.SIGINT, lambda *a: stop.set())
stop.wait()
controller.stop()
EOF
  setsid "$PY" "$RUN/smtpd.py" "$DIR/smtp" "$SMTP_PORT" "$SMTP_USER" "$SMTP_PASSWORD" "$DIR/tls/server.crt" "$DIR/tls/server.key" \
    >"$RUN/smtp.log" 2>&1 </dev/null &
  echo $! >"$RUN/smtp.pid"
}

write_env() {
  cat >"$DIR/servers.env" <<EOF
EM_FTP_PORT=$FTP_PORT
EM_FTP_USER=$FTP_USER
EM_FTP_PASSWORD=$FTP_PASSWORD
EM_FTP_ROOT=$DIR/ftp
EM_SFTP_PORT=$SFTP_PORT
EM_SFTP_USER=$SFTP_USER
EM_SFTP_PASSWORD=$SFTP_PASSWORD
EM_SFTP_ROOT=$DIR/sftp
EM_IMAP_PORT=$IMAP_PORT
EM_POP3_PORT=$POP3_PORT
EM_MAIL_USERS=$MAIL_USERS
EM_MAIL_PASSWORD=$MAIL_PASSWORD
EM_SMTP_PORT=$SMTP_PORT
EM_SMTP_USER=$SMTP_USER
EM_SMTP_PASSWORD=$SMTP_PASSWORD
EM_SMTP_OUT=$DIR/smtp
EOF
}

stop_one() { # name
  if running "$1"; then
    kill "$(cat "$RUN/$1.pid")" 2>/dev/null || true
    for _ in $(seq 1 50); do running "$1" || break; sleep 0.1; done
  fi
  rm -f "$RUN/$1.pid"
}

case "${1:-}" in
  start)
    [ "$(id -u)" = 0 ] || { log "must run as root"; exit 1; }
    install_packages
    make_users_and_folders
    make_tls
    start_crl;     wait_port crl "$CRL_PORT"
    start_ftp;     wait_port ftp "$FTP_PORT"
    start_sftp;    wait_port sshd "$SFTP_PORT"
    start_dovecot; wait_port dovecot "$IMAP_PORT"; wait_port dovecot "$POP3_PORT"
    start_smtp;    wait_port smtp "$SMTP_PORT"
    write_env
    log "FTP :$FTP_PORT, SFTP :$SFTP_PORT, IMAP :$IMAP_PORT, POP3 :$POP3_PORT, SMTP :$SMTP_PORT on 127.0.0.1 ($DIR)"
    ;;
  stop)
    rm -f "$DIR/servers.env"
    for s in smtp dovecot sshd ftp crl; do stop_one "$s"; done
    if [ -f "$CA_SYSTEM" ]; then rm -f "$CA_SYSTEM"; update-ca-certificates >/dev/null 2>&1 || true; fi
    log "stopped"
    ;;
  *)
    echo "usage: $0 start|stop" >&2; exit 2 ;;
esac
