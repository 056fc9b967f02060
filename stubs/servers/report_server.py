#!/usr/bin/env python3
"""Stand-in for the vendor's report pages (the online report / ping URLs the programs call).

Usage: report_server.py PORT LOGFILE
Listens on 127.0.0.1:PORT and appends one line per request, "GET path?query", to LOGFILE;
answers 200 with an empty page.
"""
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        with open(sys.argv[2], "a", encoding="utf-8") as log:
            log.write(self.command + " " + self.path + "\n")
        self.send_response(200)
        self.send_header("Content-Type", "text/html")
        self.send_header("Content-Length", "0")
        self.end_headers()

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
