# Stand-in for the update host named in src/Program.cs, which can't be reached here.
# The updater reaches it as its http_proxy: each request's URL path is served as a file from FOLDER.
# Usage: python3 stubs/updateserver.py PORT FOLDER
import http.server, os, sys, urllib.parse


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        path = os.path.join(sys.argv[2], urllib.parse.urlsplit(self.path).path.lstrip("/"))
        if not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            data = f.read()
        self.send_response(200)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


http.server.HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
