# Stand-in for the A3 server's web services and file store, for tests and the example only:
# the Seguridad.asmx SOAP service (GetTransferConfiguration) and the HTTP file store, on 127.0.0.1:8081.
# Usage: /usr/bin/python3 stubs/servidor.py ROOT
import base64, os, sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.dom import minidom

NS = "http://serverName/A3WebServices/"
SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
CREDENTIALS = "Basic " + base64.b64encode(b"<http-user>:<http-password>").decode()
ROOT = sys.argv[1]


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def answer(self, status, body=b"", headers=()):
        self.send_response(status)
        for name, value in headers:
            self.send_header(name, value)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def local_path(self):
        return os.path.join(ROOT, self.path.split("?")[0].lstrip("/"))

    def authorized(self):
        if self.headers.get("Authorization") == CREDENTIALS:
            return True
        self.answer(401, headers=[("WWW-Authenticate", 'Basic realm="A3"')])
        return False

    def do_POST(self):
        request = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if not self.path.endswith("/Seguridad.asmx"):
            return self.answer(404)
        operation = ET.fromstring(request).find("{%s}Body/{%s}GetTransferConfiguration" % (SOAP, NS))
        if operation is None:
            return self.fault("Operación no soportada")
        configuration = os.path.join(os.path.dirname(self.local_path()), operation.findtext("{%s}ConfigurationID" % NS, "") + ".xml")
        if not os.path.isfile(configuration):
            return self.fault("No existe la configuración " + configuration)
        root = minidom.parse(configuration).documentElement
        root.setAttribute("xmlns", "")
        self.soap(200, '<GetTransferConfigurationResponse xmlns="%s"><GetTransferConfigurationResult>%s'
                       '</GetTransferConfigurationResult></GetTransferConfigurationResponse>' % (NS, root.toxml()))

    def fault(self, message):
        self.soap(500, "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>%s</faultstring></soap:Fault>" % message)

    def soap(self, status, body):
        envelope = '<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body>%s</soap:Body></soap:Envelope>'
        self.answer(status, (envelope % (SOAP, body)).encode("utf-8"), [("Content-Type", "text/xml; charset=utf-8")])

    def do_PUT(self):
        data = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.authorized():
            os.makedirs(os.path.dirname(self.local_path()), exist_ok=True)
            with open(self.local_path(), "wb") as f:
                f.write(data)
            self.answer(201)

    def do_GET(self):
        if self.authorized():
            if not os.path.isfile(self.local_path()):
                return self.answer(404)
            with open(self.local_path(), "rb") as f:
                self.answer(200, f.read(), [("Content-Type", "application/octet-stream")])


ThreadingHTTPServer(("127.0.0.1", 8081), Handler).serve_forever()
