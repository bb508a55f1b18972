#!/usr/bin/env python3
"""Stand-in for the letter service and the update feed, on localhost.

POST /formResponse keeps the letter in the form field entry.510653889; GET /getletter answers
the oldest kept letter not yet fetched, or 404 when none is left; GET /UpdateInfo.xml serves the
update feed file beside this script (or the file named by --feed).
Usage: postal_server.py [--port 8765] [--feed FILE]
"""
import argparse
import os
from collections import deque
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

LETTER_FIELD = "entry.510653889"


def make_handler(letters, feed_path):
    class Handler(BaseHTTPRequestHandler):
        def answer(self, status, body=b"", content_type="text/plain; charset=utf-8"):
            self.send_response(status)
            self.send_header("Content-Type", content_type)
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)

        def do_POST(self):
            if self.path != "/formResponse":
                return self.answer(404)
            body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
            text = parse_qs(body).get(LETTER_FIELD, [""])[0]
            if not text:
                return self.answer(400)
            letters.append(text)
            self.answer(200)

        def do_GET(self):
            if self.path == "/getletter":
                if not letters:
                    return self.answer(404)
                return self.answer(200, letters.popleft().encode("utf-8"))
            if self.path == "/UpdateInfo.xml":
                with open(feed_path, "rb") as feed:
                    return self.answer(200, feed.read(), "application/xml")
            self.answer(404)

        def log_message(self, *args):
            pass

    return Handler


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8765)
    parser.add_argument("--feed", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "UpdateInfo.xml"))
    args = parser.parse_args()
    server = ThreadingHTTPServer(("localhost", args.port), make_handler(deque(), args.feed))
    server.serve_forever()


if __name__ == "__main__":
    main()
