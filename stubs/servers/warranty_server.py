#!/usr/bin/env python3
"""Stand-in for 006's (SydaRo.exe) fixed hosts, reached through http_proxy:
  hub.example          /apps/Broker?h_fields=..&h_product=<pn>|h_query=<pn>  product OIDs (XML)
                       /apps/Nav?h_product=<oid>&h_pagetype=smallimage|largeimage  product image (PNG)
  carepacks.example    /CarepacksEOL/CrestInfo.svc/GetCrestFamilyInfo[Ex]?ProductNumber=<pn>  (POST, JSON)
                       /CarepacksEOL/CrestInfo.svc/GetCarePackInfoListForProduct?ProductNumber=..&cc=..  (POST, JSON list)
  productid.example    /ediags/solutions/ProductIdentification/Post  (POST, JSON {"Client":..,"pk":[{"SerialNumber","ProductNumber",..}]})
A CONNECT (https through the proxy) is logged and answered with TLS, a certificate for the requested
host signed by the stand-in's own CA (case_server.py's): copy CERTDIR/<hash>.0 into
~/.config/.mono/new-certs/Trust/ so that Mono trusts it.

Usage: warranty_server.py PORT DATAFILE LOGFILE CERTDIR
Appends one line per request, "METHOD url [body]", to LOGFILE. The data file (also read by the
entitlement program stand-in, stubs/HPWSD, through STANDIN_WARRANTY_DATA):
  <warranty>
    <entitlement serial="5CD0000000" start="2025-01-31" end="2027-01-31" [contractEnd="..." [svcType="HS"]] [error="n"] [country="US"] />
    <product number="1A2B3CD" name="..." nameOid="101" seriesOid="102" supportOid="103" productLine="KV"
             familyCode="5" [live="yyyy-mm-dd"] [obsolete="..."] [eos="..."] [baseWarranty="1"] [serial="..."] />
    <carepack product="1A2B3CD" [country="US"] link="https://..." [coverageYears="2"] [discountText="..."]
              [discountExpiry="yyyy-mm-dd"] [enabled="true"] [throttle="0"] [postponeTill="yyyy-mm-dd"]
              [title=".."] [offerTitle=".."] [eolPromo=".."] [ctaText=".."] [video="false"] [offerRank="0"]
              [categoryIndex="0"] [throttlePeriod="0"] />
  </warranty>
A product number the data file doesn't hold: Broker count="0", Crest Status "NotFound", no care
pack (empty list), product identification answers nothing (404).
"""
import calendar, datetime, json, os, ssl, struct, subprocess, sys, zlib
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs
sys.dont_write_bytecode = True
from case_server import make_certificates

DATA = sys.argv[2] if len(sys.argv) > 2 else ""


def data():
    return ET.parse(DATA).getroot()


def find(tag, **match):
    for e in data().iter(tag):
        if all((e.get(k) or "").upper() == (v or "").upper() for k, v in match.items()):
            return e
    return None


def json_date(text):
    """yyyy-mm-dd as a DataContractJsonSerializer DateTime, "/Date(ms)/" (dumps escapes the slashes)."""
    if not text:
        return "/Date(-62135596800000)/"
    d = datetime.datetime.strptime(text, "%Y-%m-%d")
    return "/Date(%d)/" % (calendar.timegm(d.timetuple()) * 1000)


def dumps(value):
    """JSON with dates escaped as DataContractJsonSerializer writes and requires them: "\\/Date(ms)\\/"."""
    return json.dumps(value).replace('"/Date(', '"\\/Date(').replace(')/"', ')\\/"')


def tls(host):
    """A server context with a certificate for host from the CA that make_certificates left in CERTDIR."""
    folder = sys.argv[4]
    cert, ext = os.path.join(folder, host + ".pem"), os.path.join(folder, host + ".ext")
    if not os.path.exists(cert):
        with open(ext, "w") as f:
            f.write("subjectAltName=DNS:%s\nextendedKeyUsage=serverAuth\n" % host)
        subprocess.run(["openssl", "x509", "-req", "-in", os.path.join(folder, "server.csr"), "-CA", os.path.join(folder, "ca.pem"),
                        "-CAkey", os.path.join(folder, "ca.key"), "-CAcreateserial", "-days", "2", "-out", cert, "-extfile", ext],
                       check=True, capture_output=True)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, os.path.join(folder, "server.key"))
    return context


def png(text):
    """A 1x1 PNG whose colour comes from the OID, so each product has its own image."""
    h = zlib.crc32(text.encode()) & 0xFFFFFF
    def chunk(kind, body):
        return struct.pack(">I", len(body)) + kind + body + struct.pack(">I", zlib.crc32(kind + body) & 0xFFFFFFFF)
    raw = b"\0" + bytes([(h >> 16) & 255, (h >> 8) & 255, h & 255])
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", 1, 1, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(raw)) + chunk(b"IEND", b""))


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.0"

    def answer(self, status, body=b"", kind="application/json"):
        if isinstance(body, str):
            body = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_request_line(self, body=""):
        with open(sys.argv[3], "a", encoding="utf-8") as log:
            log.write(self.command + " " + self.path + (" " + body if body else "") + "\n")

    def do_CONNECT(self):
        """The tunnel: TLS on this connection, then its requests are served as the others."""
        self.log_request_line()
        self.send_response(200)
        self.end_headers()
        self.connection = tls(self.path.split(":")[0]).wrap_socket(self.connection, server_side=True)
        self.rfile, self.wfile = self.connection.makefile("rb"), self.connection.makefile("wb")
        self.close_connection = False

    def do_GET(self):
        self.handle_any("")

    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        self.handle_any(self.rfile.read(length).decode("utf-8") if length else "")

    def handle_any(self, body):
        self.log_request_line(body)
        url = urlsplit(self.path)
        host = (url.hostname or self.headers.get("Host", "").split(":")[0]).lower()
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        path = url.path
        if host == "hub.example" and path.endswith("/Broker"):
            pn = q.get("h_product") or q.get("h_query") or ""
            p = find("product", number=pn)
            if p is None:
                return self.answer(200, '<result count="0" />', "text/xml")
            return self.answer(200, '<result count="1"><product><product_master>'
                               '<field name="product_name_oid">%s</field><field name="support_category_oid">%s</field>'
                               '</product_master></product></result>' % (p.get("nameOid", ""), p.get("supportOid", "")), "text/xml")
        if host == "hub.example" and path.endswith("/Nav"):
            oid = q.get("h_product", "")
            if find("product", nameOid=oid) is None:
                return self.answer(404, "", "text/plain")
            return self.answer(200, png(oid + q.get("h_pagetype", "")), "image/png")
        if host == "carepacks.example" and "/CrestInfo.svc/GetCrestFamilyInfo" in path:
            p = find("product", number=q.get("ProductNumber", ""))
            if p is None:
                return self.answer(200, dumps({"ProductNumber": q.get("ProductNumber", ""), "Status": "NotFound"}))
            r = {"ProductNumber": p.get("number"), "HwFamilyCode": int(p.get("familyCode", "0")),
                 "ProductLineCode": p.get("productLine", ""), "Status": "OK"}
            if path.endswith("Ex"):
                r.update({"LiveDate": json_date(p.get("live")), "ObsoleteDate": json_date(p.get("obsolete")),
                          "EOSDate": json_date(p.get("eos")), "BaseWarrantyPeriod": int(p.get("baseWarranty", "1"))})
            return self.answer(200, dumps(r))
        if host == "carepacks.example" and path.endswith("/GetCarePackInfoListForProduct"):
            offers = [c for c in data().iter("carepack")
                      if c.get("product", "").upper() == q.get("ProductNumber", "").upper()
                      and c.get("country", q.get("cc", "")).upper() == q.get("cc", "").upper()]
            return self.answer(200, dumps([{
                "CarepackLink": c.get("link", ""), "CoverageYears": int(c.get("coverageYears", "0")),
                "DiscountText": c.get("discountText", ""), "DiscountExpiry": json_date(c.get("discountExpiry")),
                "Enabled": c.get("enabled", "true") == "true", "Throttle": int(c.get("throttle", "0")),
                "PostponeTill": json_date(c.get("postponeTill")), "CarepackTitle": c.get("title", ""),
                "OfferTitle": c.get("offerTitle", ""), "EOLPromo": c.get("eolPromo", ""), "CTAText": c.get("ctaText", ""),
                "Video": c.get("video") == "true", "OfferRank": int(c.get("offerRank", "0")),
                "CategoryIndex": int(c.get("categoryIndex", "0")), "ThrottlePeriod": int(c.get("throttlePeriod", "0"))}
                for c in offers]))
        if host == "productid.example" and path.endswith("/ProductIdentification/Post"):
            pk = (json.loads(body or "{}").get("pk") or [{}])[0]
            p = find("product", number=pk.get("ProductNumber", "")) if pk.get("ProductNumber") else None
            if p is None and pk.get("SerialNumber"):
                p = find("product", serial=pk.get("SerialNumber"))
            if p is None:
                return self.answer(404, "[]")
            oid = p.get("nameOid", "0")
            return self.answer(200, dumps([{
                "ProductNumber": p.get("number"), "ProductName": p.get("name", ""), "ProductLineCode": p.get("productLine", ""),
                "ProductNameOid": int(oid), "ProductSeriesOid": int(p.get("seriesOid", "0")),
                "SupportNameOid": int(p.get("supportOid", "0")), "SerialNumber": pk.get("SerialNumber", ""),
                "SmImgUri": "http://hub.example/apps/Nav?h_product=%s&h_pagetype=smallimage" % oid,
                "LgImgUri": "http://hub.example/apps/Nav?h_product=%s&h_pagetype=largeimage" % oid}]))
        self.answer(404, "", "text/plain")

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    make_certificates(sys.argv[4])
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
