# Stand-in for the A3 server's FTPS service, for tests and the example only: pyftpdlib with explicit TLS
# required on control and data connections, on 127.0.0.1:2121.
# Usage: /usr/bin/python3 stubs/ftps.py HOME CERT KEY
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import TLS_FTPHandler
from pyftpdlib.servers import FTPServer

home, cert, key = sys.argv[1:4]
authorizer = DummyAuthorizer()
for user in ("<ftp-user>", "A3\\<ftp-user>"):
    authorizer.add_user(user, "<ftp-password>", home, perm="elradfmw")
TLS_FTPHandler.authorizer = authorizer
TLS_FTPHandler.certfile = cert
TLS_FTPHandler.keyfile = key
TLS_FTPHandler.tls_control_required = True
TLS_FTPHandler.tls_data_required = True
FTPServer(("127.0.0.1", 2121), TLS_FTPHandler).serve_forever()
