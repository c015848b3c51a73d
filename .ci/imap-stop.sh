#!/bin/bash
# Stops what .ci/imap-start.sh started and removes its files and its CA (also from .NET's CRL cache).
D=/tmp/portals-imap
for f in $D/run/master.pid $D/http.pid; do
  [ -f $f ] || continue; P=$(cat $f); kill $P 2>/dev/null
  for i in $(seq 50); do kill -0 $P 2>/dev/null || break; sleep 0.1; done
done
rm -f ~/.dotnet/corefx/cryptography/crls/$(openssl x509 -hash -noout -in $D/ssl/ca.crt 2>/dev/null).*.crl
rm -f /usr/local/share/ca-certificates/portals-imap-ca.crt && update-ca-certificates --fresh >/dev/null 2>&1
rm -rf $D
