"""Stand-in for the maker's LAN server service (https://www.vendor.example/product/IPCollect.aspx),
which cannot be had here. It is not the real service: a small working replacement for IPCollect's
tests, written from what HTTPSHelper sends and reads.

It listens on 127.0.0.1 as an HTTP proxy. A client that honours http_proxy asks it for
CONNECT www.vendor.example:443; it accepts, then speaks TLS itself with the certificate given
(one for www.vendor.example, signed by a test CA that the client trusts) and serves:
  GET /product/IPCollect.aspx?HDKey=..&LANIP=..&LANPort=..&ServiceName=..&ComputerName=..
      records that computer under its HDKey (a new report replaces the old one) -> "SUCCESS";
      a report without an HDKey is refused -> "ERROR"
  GET /product/IPCollect.aspx
      -> "SUCCESS", then one line per recorded computer:
         LANIP=..&LANPort=..&ComputerName=..&ServiceName=..

usage: ipcollect_server.py CERT KEY PORT_FILE   (the port chosen is written to PORT_FILE)
"""
import socketserver
import ssl
import sys
import threading
from urllib.parse import parse_qsl, urlsplit

HOST = "www.vendor.example"
PATH = "/product/IPCollect.aspx"
FIELDS = ("LANIP", "LANPort", "ComputerName", "ServiceName")

computers = {}
lock = threading.Lock()


def read_head(stream):
    """The request line and the header lines up to the blank line; None when the peer closed."""
    line = stream.readline()
    if not line:
        return None
    while stream.readline() not in (b"\r\n", b"\n", b""):
        pass
    return line.decode("latin-1").split()


def answer(path):
    url = urlsplit(path)
    if url.path != PATH:
        return "404 Not Found", "NOT FOUND"
    if not url.query:
        with lock:
            lines = ["&".join(f"{k}={c.get(k, '')}" for k in FIELDS) for c in computers.values()]
        return "200 OK", "\r\n".join(["SUCCESS"] + lines)
    report = dict(parse_qsl(url.query, keep_blank_values=True))
    if not report.get("HDKey"):
        return "200 OK", "ERROR"
    with lock:
        computers[report["HDKey"]] = report
    return "200 OK", "SUCCESS"


class Proxy(socketserver.StreamRequestHandler):
    def handle(self):
        head = read_head(self.rfile)
        if not head or head[0] != "CONNECT" or head[1] != f"{HOST}:443":
            self.wfile.write(b"HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\n\r\n")
            return
        self.wfile.write(b"HTTP/1.1 200 Connection established\r\n\r\n")
        self.wfile.flush()
        with self.server.tls.wrap_socket(self.connection, server_side=True) as tls, tls.makefile("rwb") as stream:
            while True:
                request = read_head(stream)
                if not request:
                    return
                status, body = answer(request[1]) if request[0] == "GET" else ("405 Method Not Allowed", "")
                data = (body + "\r\n").encode("utf-8")
                stream.write(f"HTTP/1.1 {status}\r\nContent-Type: text/plain; charset=utf-8\r\n"
                             f"Content-Length: {len(data)}\r\n\r\n".encode("ascii") + data)
                stream.flush()


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


def main(cert, key, port_file):
    server = Server(("127.0.0.1", 0), Proxy)
    server.tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    server.tls.load_cert_chain(cert, key)
    with open(port_file, "w") as f:
        f.write(str(server.server_address[1]))
    server.serve_forever()


if __name__ == "__main__":
    main(*sys.argv[1:4])
