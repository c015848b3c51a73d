#!/bin/bash
# Starts the mailbox for ManageMail: Debian's dovecot serving IMAPS on 127.0.0.1:10993, user meetings@localhost
# (password secret) with the folders INBOX and "Deleted Items", empty (the tests append their mails). The server
# certificate comes from a CA made here and trusted system-wide; MailKit checks revocation, so the certificate names
# a CRL that a loopback http server (port 10980) serves. Stop with .ci/imap-stop.sh.
set -euo pipefail
D=/tmp/portals-imap; M=$D/mail/meetings
[ -f $D/run/master.pid ] && bash "$(dirname "$0")/imap-stop.sh"  # a running one is replaced
command -v dovecot >/dev/null || { apt-get update -qq && apt-get install -y -qq dovecot-imapd openssl ca-certificates >/dev/null; }
rm -rf $D && mkdir -p $D/ssl $D/crl $D/run "$M"/{cur,new,tmp} "$M/.Deleted Items"/{cur,new,tmp}
cd $D/ssl
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj "/CN=portals-imap CA $(date +%s%N)" \
  -addext basicConstraints=critical,CA:TRUE -addext keyUsage=critical,keyCertSign,cRLSign \
  -keyout ca.key -out ca.crt 2>/dev/null
printf '[ca]\ndefault_ca=d\n[d]\ndatabase=index.txt\ndefault_md=sha256\ndefault_crl_days=7\n' > crl.cnf; : > index.txt
openssl ca -config crl.cnf -gencrl -keyfile ca.key -cert ca.crt 2>/dev/null | openssl crl -outform DER -out $D/crl/ca.crl
openssl req -newkey rsa:2048 -nodes -subj /CN=localhost -keyout server.key -out server.csr 2>/dev/null
printf 'subjectAltName=DNS:localhost,IP:127.0.0.1\nextendedKeyUsage=serverAuth\ncrlDistributionPoints=URI:http://127.0.0.1:10980/ca.crl\n' > server.ext
openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 2 -extfile server.ext -out server.crt 2>/dev/null
# .NET on Linux trusts /etc/ssl/certs
cp ca.crt /usr/local/share/ca-certificates/portals-imap-ca.crt && update-ca-certificates >/dev/null 2>&1
# passwd-file: user:pass:uid:gid:gecos:home (uid 0 is refused; 5000 need not exist)
echo "meetings@localhost:{PLAIN}secret:5000:5000::$M" > $D/users
chown -R 5000:5000 $D/mail
cat > $D/dovecot.conf <<EOF
protocols = imap
listen = 127.0.0.1
base_dir = $D/run
state_dir = $D/run/state
log_path = $D/dovecot.log
ssl = required
ssl_cert = <$D/ssl/server.crt
ssl_key = <$D/ssl/server.key
passdb {
  driver = passwd-file
  args = $D/users
}
userdb {
  driver = passwd-file
  args = $D/users
}
mail_location = maildir:~
service imap-login {
  inet_listener imap {
    port = 0
  }
  inet_listener imaps {
    port = 10993
    ssl = yes
  }
}
EOF
dovecot -c $D/dovecot.conf 2>>$D/dovecot.log || { cat $D/dovecot.log; exit 1; }  # 2>: the master keeps stderr open
setsid python3 -m http.server 10980 --bind 127.0.0.1 --directory $D/crl >$D/http.log 2>&1 < /dev/null & echo $! > $D/http.pid
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/10993) 2>/dev/null && (exec 3<>/dev/tcp/127.0.0.1/10980) 2>/dev/null && break; sleep 0.1; done
echo "imap: dovecot pid $(cat $D/run/master.pid), crl http pid $(cat $D/http.pid)"
