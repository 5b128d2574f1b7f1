#!/usr/bin/env python3
# Stand-in for the game's sign-in and file server: serves this folder over HTTP GET and answers
# POST /auth. Run: python3 server.py PORT (on 127.0.0.1 only).
import http.server, json, os, secrets, sys, urllib.parse

ACCOUNTS = {"tester": "secret"}


class Handler(http.server.SimpleHTTPRequestHandler):
    def do_POST(self):
        form = dict(urllib.parse.parse_qsl(self.rfile.read(int(self.headers["Content-Length"])).decode()))
        if self.path == "/auth" and (form.get("account"), form.get("password")) in ACCOUNTS.items():
            reply = {"Success": True, "Token": secrets.token_hex(16)}
        else:
            reply = {"Success": False, "Message": "Wrong account or password."}
        self.send_response(200)
        self.end_headers()
        self.wfile.write(json.dumps(reply).encode())


os.chdir(sys.path[0])
http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
