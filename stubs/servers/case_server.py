#!/usr/bin/env python3
"""Stand-in for the case service that part 001's AWSUtil posts the new support case to
(SFDCClient.GetCaseExt: https://<host>/<optionUrl of the contact option>, JSON, signed AWS4-HMAC-SHA256).

Usage: case_server.py PORT LOGFILE CERTDIR
Serves HTTPS on 127.0.0.1:PORT (0: a free port, printed as the first line). On start it makes, with the
openssl command, its own CA and a certificate for localhost and api.support-gateway.example in CERTDIR:
CERTDIR/ca.pem and the same file as CERTDIR/<subject hash>.0, the name Mono looks for in its trust folder
(~/.config/.mono/new-certs/Trust/); copy it there so that the program trusts the service.
Point the program at it with HKLM ...\\MellaDor\\HPSATest "TestMode-SFDCProxy" = "localhost:PORT".

Each POST is appended to LOGFILE as one JSON line {"path", "host", "apiKey", "date", "signed", "request"},
then answered as the code parses it (RESTAPICRMCreateCaseExtResponse):
  signature missing or wrong (the client signs with an empty secret) -> 403, FaultItemList
  no CaseExchange Description, Asset SerialNumber or Contact               -> 200, FaultItemList
  else a new case: {"CaseExchange": {"CaseID": "<SerialNumber>-<n>", "ID": "500<n>", ...}}, n = 1, 2, ...
"""
import datetime
import hashlib
import hmac
import itertools
import json
import os
import re
import ssl
import subprocess
import sys
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

cases = itertools.count(1)


def make_certificates(folder):
    os.makedirs(folder, exist_ok=True)
    ca, ca_key = os.path.join(folder, "ca.pem"), os.path.join(folder, "ca.key")
    cert, key, csr = (os.path.join(folder, n) for n in ("server.pem", "server.key", "server.csr"))
    ext = os.path.join(folder, "server.ext")
    run = lambda *args: subprocess.run(["openssl", *args], check=True, capture_output=True)
    run("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "2", "-keyout", ca_key, "-out", ca,
        "-subj", "/CN=Case service stand-in " + uuid.uuid4().hex[:8],
        "-addext", "basicConstraints=critical,CA:TRUE", "-addext", "keyUsage=critical,keyCertSign")
    run("req", "-newkey", "rsa:2048", "-nodes", "-keyout", key, "-out", csr, "-subj", "/CN=localhost")
    with open(ext, "w") as f:
        f.write("subjectAltName=DNS:localhost,DNS:api.support-gateway.example\nextendedKeyUsage=serverAuth\n")
    run("x509", "-req", "-in", csr, "-CA", ca, "-CAkey", ca_key, "-CAcreateserial", "-days", "2", "-out", cert, "-extfile", ext)
    subject_hash = run("x509", "-hash", "-noout", "-in", ca).stdout.decode().strip()
    with open(ca) as f, open(os.path.join(folder, subject_hash + ".0"), "w") as trust:
        trust.write(f.read())
    return cert, key


def hmac256(key, text):
    return hmac.new(key, text.encode("utf-8"), hashlib.sha256).digest()


def signature(text, host, uri, date, api_key):
    """AWSUtil.Sign: the canonical request of its five headers, keyed from "AWS4" and an empty secret."""
    payload = hashlib.sha256(text.encode("utf-8")).hexdigest()
    length = len(text.encode("utf-8"))
    headers = "content-length:%d\ncontent-type:application/json\nhost:%s\nx-amz-date:%s\nx-api-key:%s\n" % (length, host, date, api_key)
    canonical = "POST\n%s\n\n%s\ncontent-type;host;x-amz-date;x-api-key\n%s" % (uri, headers, payload)
    scope = "%s/us-west-2/apigateway/aws4_request" % date[:8]
    to_sign = "AWS4-HMAC-SHA256\n%s\n%s\n%s" % (date, scope, hashlib.sha256(canonical.encode("utf-8")).hexdigest())
    key = hmac256(hmac256(hmac256(hmac256(b"AWS4", date[:8]), "us-west-2"), "apigateway"), "aws4_request")
    return hmac.new(key, to_sign.encode("utf-8"), hashlib.sha256).hexdigest()


def signed(handler, text):
    match = re.search(r"Signature=([0-9a-f]{64})", handler.headers.get("Authorization") or "")
    api_key, date = handler.headers.get("x-api-key") or "", handler.headers.get("X-Amz-date") or ""
    if not match or not api_key or not re.fullmatch(r"\d{8}T\d{6}Z", date):
        return False
    sent = datetime.datetime.strptime(date, "%Y%m%dT%H%M%SZ")
    parts = handler.path.lstrip("/").split("/")
    # the signed host may carry the start of the path (api.support-gateway.example/v3), the rest is the API's name;
    # the signature's own clock may be a second off the date header
    for cut in range(len(parts)):
        host = "/".join([handler.headers.get("Host", "")] + parts[:cut])
        for skew in (0, -1, 1):
            when = (sent + datetime.timedelta(seconds=skew)).strftime("%Y%m%dT%H%M%SZ")
            if hmac.compare_digest(signature(text, host, "/".join(parts[cut:]), when, api_key), match.group(1)):
                return True
    return False


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        text = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        ok = signed(self, text)
        try:
            request = json.loads(text)
        except ValueError:
            request = None
        with open(sys.argv[2], "a", encoding="utf-8") as log:
            log.write(json.dumps({"path": self.path, "host": self.headers.get("Host"), "apiKey": self.headers.get("x-api-key"),
                                  "date": self.headers.get("X-Amz-date"), "signed": ok, "request": request}) + "\n")
        if not ok:
            return self.answer(403, {"FaultItemList": [{"Origin": "gateway", "ReturnCode": "403", "StatusText": "Signature does not match"}]})
        case = (request or {}).get("CaseExchange") or {}
        serial = (case.get("Asset") or {}).get("SerialNumber")
        missing = [name for name, value in (("Description", case.get("Description")), ("Asset.SerialNumber", serial),
                                            ("Contact", case.get("Contact"))) if not value]
        if missing:
            return self.answer(200, {"FaultItemList": [{"Origin": "case", "ReturnCode": "400", "StatusText": "Missing " + name} for name in missing]})
        n = next(cases)
        self.answer(200, {"CaseExchange": {"TransactionStatus": "Success", "MessageCode": "0", "MessageDescription": "Case created",
                                           "CaseID": "%s-%d" % (serial, n), "ID": "500%07d" % n, "Subject": case.get("Subject")}})

    def answer(self, status, value):
        payload = json.dumps(value).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    certificate, private_key = make_certificates(sys.argv[3])
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(certificate, private_key)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print(server.server_address[1], flush=True)
    server.serve_forever()
