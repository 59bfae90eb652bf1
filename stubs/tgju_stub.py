# Stand-in for the rates site's profile pages, for runs and tests on this machine only.
# Usage: python3 stubs/tgju_stub.py RATES_FILE PORT  (serves on 127.0.0.1)
# RATES_FILE: one line a rate, "slug price time", e.g. "price_eur 1,234,000 2026-12-13 14:30:00";
# it is read anew at each request. GET /profile/<slug> answers the page, anything else 404.
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

RATES_FILE, PORT = sys.argv[1], int(sys.argv[2])


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        rates = {}
        with open(RATES_FILE, encoding="utf-8") as f:
            for line in f:
                parts = line.split(None, 2)
                if len(parts) == 3:
                    rates[parts[0]] = (parts[1], parts[2].strip())
        slug = self.path[len("/profile/"):] if self.path.startswith("/profile/") else None
        if slug not in rates:
            self.send_error(404)
            return
        price, time = rates[slug]
        body = ("<html><body>"
                f'<span data-col="info.last_trade.PDrCotVal">{price}</span>'
                f'<span data-col="info.last_trade.time">{time}</span>'
                "</body></html>").encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
