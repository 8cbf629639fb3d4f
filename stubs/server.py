#!/usr/bin/env python3
# Stand-in for the download server updates.example: serves stubs/ on 127.0.0.1:8000, also as http_proxy.
import http.server, os, urllib.parse


class Handler(http.server.SimpleHTTPRequestHandler):
    def translate_path(self, path):  # a proxied request names the absolute URL
        return super().translate_path(urllib.parse.urlsplit(path).path)


os.chdir(os.path.dirname(os.path.abspath(__file__)))
http.server.ThreadingHTTPServer(("127.0.0.1", 8000), Handler).serve_forever()
