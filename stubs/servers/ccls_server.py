#!/usr/bin/env python3
"""Stand-in for the contact service (CCLS) that part 001 asks, at the URL in HKLM
...\\HPActiveSupport\\HPSF\\ContactOption "WebService" (e.g. http://127.0.0.1:PORT/ccls).

Usage: ccls_server.py PORT DATAFILE LOGFILE
Listens on 127.0.0.1:PORT (0: a free port, printed as the first line) and answers POSTed JSON:
  .../GetWorkingHours          the contact options for the request's ServiceType ("All": every one),
                               Country and ProductLine, each with openStatus/remainingOpenTime worked
                               out from its whGroup at the service's clock in its timeZoneOffSet,
                               and a new Sequence number: {"Sequence": "..", "ContactOptionsFull": [..]}
  .../GetServiceCenterFilters  the filter groups of the request's CountryCd
  .../GetServiceCenters        the centers of CountryCd within Radius of Address whose segments
                               match FilterValueCdgroup ("All" or "A;B"), nearest first
  .../PostErrorReport          appended to LOGFILE as one JSON line
DATAFILE (JSON) holds what the service knows:
  {"options": [{<CacheFile.ChatContactOptionItem fields>, "countries": ["US"], "productLines": ["KV"]}],
   "filters": {"US": {"unitDesc": "mi", "countryLatitude": 0, "countryLongitude": 0, "filters": [..]}},
   "places": {"<address>": [lat, lng]},
   "centers": [{<ServiceCenter fields>, "segments": ["NB"]}]}
"countries"/"productLines" left out match every request. Unknown countries or addresses answer errorDesc.
"""
import datetime
import itertools
import json
import math
import re
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

sequence = itertools.count(1000)


def in_range(ranges, number):
    for part in ranges.split():
        low, _, high = part.partition("-")
        if int(low) <= number <= int(high or low):
            return True
    return False


def open_minutes(wh_group, zone, now_utc):
    """Minutes the option stays open from now (1440 for always), 0 when closed."""
    if not wh_group:
        return 1440
    match = re.search(r"([+-])(\d\d)(\d\d)", zone or "")
    local = now_utc
    if match:
        sign = -1 if match.group(1) == "-" else 1
        local = now_utc + sign * datetime.timedelta(hours=int(match.group(2)), minutes=int(match.group(3)))
    minute = local.hour * 60 + local.minute
    for entry in wh_group.split(";"):
        months, days, hours = [f.strip() for f in entry.split(",")[:3]]
        start, _, end = hours.partition("-")
        start_m = int(start[:2]) * 60 + int(start[2:4])
        end_m = int(end[:2]) * 60 + int(end[2:4])
        if in_range(months, local.month) and in_range(days, local.isoweekday()) and start_m <= minute <= end_m:
            return 1440 if start_m == 0 and end_m == 1440 else end_m - minute
    return 0


def distance(a, b, unit):
    lat1, lng1, lat2, lng2 = map(math.radians, (a[0], a[1], b[0], b[1]))
    h = math.sin((lat2 - lat1) / 2) ** 2 + math.cos(lat1) * math.cos(lat2) * math.sin((lng2 - lng1) / 2) ** 2
    return 2 * math.asin(math.sqrt(h)) * (3958.8 if unit == "mi" else 6371.0)


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8-sig")
        request = json.loads(body) if body else {}
        with open(sys.argv[2], encoding="utf-8") as f:
            data = json.load(f)
        operation = self.path.rstrip("/").rsplit("/", 1)[-1]
        if operation == "PostErrorReport":
            with open(sys.argv[3], "a", encoding="utf-8") as log:
                log.write(json.dumps(request) + "\n")
            return self.answer({})
        handler = {"GetWorkingHours": self.working_hours, "GetServiceCenterFilters": self.filters,
                   "GetServiceCenters": self.centers}.get(operation)
        if handler is None:
            self.send_error(404)
        else:
            self.answer(handler(request, data))

    do_Post = do_POST  # SendErrorReport sends its method as "Post"

    def working_hours(self, request, data):
        now = datetime.datetime.utcnow()
        options = []
        for option in data.get("options", []):
            if request.get("ServiceType", "All") not in ("All", option.get("serviceType")):
                continue
            if "countries" in option and request.get("Country") not in option["countries"]:
                continue
            if "productLines" in option and request.get("ProductLine") not in option["productLines"]:
                continue
            item = {k: v for k, v in option.items() if k not in ("countries", "productLines")}
            minutes = open_minutes(item.get("whGroup"), item.get("timeZoneOffSet"), now)
            item["openStatus"] = "true" if minutes > 0 else "false"
            item["remainingOpenTime"] = str(minutes)
            options.append(item)
        return {"Sequence": str(next(sequence)), "ContactOptionsFull": options}

    def filters(self, request, data):
        country = data.get("filters", {}).get(request.get("CountryCd"))
        if country is None:
            return {"sequence": next(sequence), "requestStatus": "fail", "errorDesc": "No service centers in " + str(request.get("CountryCd"))}
        return dict(country, sequence=next(sequence), requestStatus="success", errorDesc="")

    def centers(self, request, data):
        country = data.get("filters", {}).get(request.get("CountryCd"))
        place = data.get("places", {}).get(request.get("Address") or "")
        if country is None or place is None:
            return {"errorDesc": "Address not found: " + str(request.get("Address"))}
        unit = country.get("unitDesc", "km")
        wanted = request.get("FilterValueCdgroup") or "All"
        found = []
        for center in data.get("centers", []):
            if center.get("countryCd") != request.get("CountryCd"):
                continue
            if wanted != "All" and not set(wanted.split(";")) & set(center.get("segments", [])):
                continue
            d = distance(place, (center["latitude"], center["longitude"]), unit)
            if d <= (request.get("Radius") or 50):
                found.append(dict({k: v for k, v in center.items() if k != "segments"}, distance=round(d, 2)))
        found.sort(key=lambda c: c["distance"])
        return {"errorDesc": "", "unitDesc": unit, "latitude": place[0], "longitude": place[1], "serviceCenters": found}

    def answer(self, value):
        payload = json.dumps(value).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    print(server.server_address[1], flush=True)
    server.serve_forever()
