#!/usr/bin/env python3
"""Stand-in for the upload server of HPCEE.exe (part 003), on 127.0.0.1 only.

POST (ServiceURL): body "message=<ceement-request ...>", gzip-compressed when Content-Type is
application/gzip, with a Handshake header computed from the CRC32 of the posted bytes as
transport/Transporter.cs computes it. A request whose Handshake doesn't match, or that holds
no ceement-request with a payload, is refused (403/400). An accepted request is kept as
<store>/<n>.xml and answered <ceement-response status_code="ok"/>; with --config FILE, the
answer also carries <payload> holding that file's <ceement-config> element (read at each answer).
GET (HeartBitURL): the heartbeat, answered 200.

  python3 ceement_upload.py --store DIR [--port N] [--config FILE]
Prints "listening on http://127.0.0.1:PORT/" once ready (--port 0 picks a free port).
"""
import argparse
import gzip
import os
import sys
import xml.etree.ElementTree as ET
import zlib
from http.server import BaseHTTPRequestHandler, HTTPServer


def handshake(body):
    h = 0
    for ch in "Velvito-Calmelix%d" % zlib.crc32(body):
        h = (h * 67 + ord(ch)) & 0xFFFFFFFF
    return h - (1 << 32) if h >= 1 << 31 else h


class Handler(BaseHTTPRequestHandler):
    def answer(self, code, text):
        data = text.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        self.answer(200, "<html><body>ceement</body></html>")

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.headers.get("Handshake") != str(handshake(body)):
            return self.answer(403, '<ceement-response status_code="error" reason="handshake"/>')
        try:
            if self.headers.get("Content-Type") == "application/gzip":
                body = gzip.decompress(body)
            text = body.decode("utf-8")
            if not text.startswith("message="):
                raise ValueError("no message")
            request = ET.fromstring(text[len("message="):])
            if not request.tag.endswith("ceement-request") or request.find(".//{*}payload") is None:
                raise ValueError("no payload")
        except (ValueError, OSError, ET.ParseError) as e:
            return self.answer(400, '<ceement-response status_code="error" reason="%s"/>' % type(e).__name__)
        store = self.server.store
        with open(os.path.join(store, "%d.xml" % (len(os.listdir(store)) + 1)), "w", encoding="utf-8") as f:
            f.write(text[len("message="):])
        config = ""
        if self.server.config:
            with open(self.server.config, encoding="utf-8") as f:
                config = "<payload>%s</payload>" % ET.tostring(ET.fromstring(f.read()), encoding="unicode")
        self.answer(200, '<ceement-response status_code="ok">%s</ceement-response>' % config)

    def log_message(self, fmt, *args):
        sys.stdout.write("%s %s\n" % (self.command, fmt % args))
        sys.stdout.flush()


def main():
    ap = argparse.ArgumentParser(description="CEEMENT upload server stand-in")
    ap.add_argument("--port", type=int, default=0)
    ap.add_argument("--store", required=True, help="folder that keeps each accepted request")
    ap.add_argument("--config", help="file with a <ceement-config> element sent back with each answer")
    a = ap.parse_args()
    os.makedirs(a.store, exist_ok=True)
    server = HTTPServer(("127.0.0.1", a.port), Handler)
    server.store = a.store
    server.config = a.config
    print("listening on http://127.0.0.1:%d/" % server.server_port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
