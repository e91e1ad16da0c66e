#!/usr/bin/env python3
"""Stand-in for the maker's update web service (a SOAP server not to be had here).

Answers, on loopback, the SOAP 1.1 calls of LanvaVex.WSUpdateInstruments from a catalogue file
(catalogue.json beside this file, or --catalogue). It checks each call's token as the program
computes it, answers versions and instrument details from the catalogue, and refuses every
licence call: it makes no unlock or activation code and enables no instrument.
"""
import argparse
import hashlib
import json
import re
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

PWD = "WS_PASSWORD_PLACEHOLDER"
NS = "http://tempuri.org/"


def token_of(xml, stamp):
    text = xml.strip() + stamp.strip() + PWD
    return hashlib.md5(text.encode("ascii", "replace")).hexdigest().upper()


def answer(catalogue, method, xml, stamp, token):
    if token != token_of(xml, stamp):
        return "AT+KO TOKEN ERROR"
    fields = {e.tag: (e.text or "") for e in ET.fromstring(xml)}
    brands = {i["serial"]: i["brand"] for i in catalogue["instruments"]}
    if fields.get("NSerie") not in brands:
        return "AT+KO-NSERIE ERROR"
    if method == "GetVersionKonfort":
        software = {s["c"]: s for s in catalogue["software"]}
        out = ""
        for color in fields.get("Colori", "").split(";"):
            s = software.get(color)
            body = "<err>NO SOFTWARE</err>" if s is None else "".join(
                "<%s>%s</%s>" % (k, escape(s[k]), k) for k in ("fileName", "dwnPath", "version", "lang"))
            out += '<software c="%s">%s</software>' % (escape(color), body)
        return "AT+OK¦<root>%s</root>" % out
    if method == "GetDetailKonfort":
        return "AT+OK¦<root><instrument><brand>%s</brand></instrument></root>" % escape(brands[fields["NSerie"]])
    if method == "IsKonfortAbilitata":
        return "AT+KO KONFORT DISABLE"
    if method in ("GetPAKonfort", "GetPAGenericAC") and "CAP" in fields \
            and not re.fullmatch(r"\d{5}", fields["CAP"]):
        return "AT+KO INVALID CAP"
    return "AT+KO REFUSED"


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = ET.fromstring(self.rfile.read(int(self.headers["Content-Length"])))
        call = body.find("{http://schemas.xmlsoap.org/soap/envelope/}Body")[0]
        method = call.tag.replace("{%s}" % NS, "")
        args = {e.tag.replace("{%s}" % NS, ""): (e.text or "") for e in call}
        result = answer(self.server.catalogue, method, args.get("xmlParameter", ""),
                        args.get("TimeStamp", ""), args.get("token", ""))
        reply = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap='
                 '"http://schemas.xmlsoap.org/soap/envelope/"><soap:Body><{0}Response xmlns="{1}">'
                 '<{0}Result>{2}</{0}Result></{0}Response></soap:Body></soap:Envelope>'
                 ).format(method, NS, escape(result)).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(reply)))
        self.end_headers()
        self.wfile.write(reply)


if __name__ == "__main__":
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8734)
    parser.add_argument("--catalogue", default=__file__.rsplit("/", 1)[0] + "/catalogue.json")
    options = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", options.port), Handler)
    with open(options.catalogue, encoding="utf-8") as f:
        server.catalogue = json.load(f)
    server.serve_forever()
