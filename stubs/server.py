#!/usr/bin/env python3
"""Stand-in for the AccessFavorites web server (www.telbelia.example, telbelia.example),
which can't be had here. It is reached as the HTTP proxy that http_proxy names, so requests
arrive with absolute URLs; paths match without regard to case. It answers Form1's pages only.
The licence page always refuses: NOT VALID.

Usage: server.py PORT DATA_FOLDER
Accounts are lines "username<TAB>password<TAB>e-mail" in DATA_FOLDER/accounts.txt;
uploaded files are kept in DATA_FOLDER/user_xmls."""
import html, os, sys, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

PAGES = "http://www.telbelia.example/AccessFavorites/program/"


def stored_file(name):
    if not name or name != os.path.basename(name) or name in (".", "..") or "\\" in name:
        return None
    return os.path.join(DATA, "user_xmls", name)


def existing_file(name):
    path = stored_file(name)
    return path if path is not None and os.path.isfile(path) else None


def last_stored(name):
    path = existing_file(name)
    if path is None:
        return "Not Found"
    return time.strftime("%m/%d/%Y %I:%M:%S %p", time.localtime(os.path.getmtime(path)))


def update_prefs(q):
    accounts_path = os.path.join(DATA, "accounts.txt")
    with open(accounts_path, encoding="utf-8") as f:
        accounts = [line.rstrip("\n").split("\t") for line in f if line.strip()]
    for account in accounts:
        if account[:2] == [q.get("username"), q.get("old_password")]:
            account[1:] = [q.get("new_password", ""), q.get("new_email", "")]
            with open(accounts_path, "w", encoding="utf-8") as f:
                f.writelines("\t".join(a) + "\n" for a in accounts)
            return PAGES + "update_prefs_success.html"
    return PAGES + "update_prefs_fail.html"


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        self.answer({})

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        self.answer({k: v[0] for k, v in parse_qs(body, keep_blank_values=True).items()})

    def answer(self, form):
        url = urlsplit(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        page = url.path.lower()
        if page == "/accessfavorites/program/validate_usability.aspx":
            self.send("NOT VALID")
        elif page == "/accessfavorites/program/user_xmls/upload_save.aspx":
            path = stored_file(q.get("filename"))
            try:
                with open(path, "w", encoding="utf-8") as f:
                    f.write(form["thetext"])
                self.send("SAVED")
            except (TypeError, KeyError, OSError):
                self.send("ERROR SAVING")
        elif page == "/accessfavorites/program/user_history.aspx":
            self.send(last_stored(q.get("local_filename")) + "|" + last_stored(q.get("remote_filename")))
        elif page == "/accessfavorites/program/user_xmls/write_uploaded_file.aspx":
            path = existing_file(q.get("remote_filename"))
            if path is None:
                self.send("FILE NOT FOUND")
            else:
                with open(path, encoding="utf-8") as f:
                    self.send("<TEXTAREA>" + html.escape(f.read(), quote=False) + "</TEXTAREA></FORM>")
        elif page == "/accessfavorites/program/update_prefs.aspx":
            self.send("", 302, update_prefs(q))
        elif page == "/accessfavorites/program/update_prefs_success.html":
            self.send("<html><body>Your preferences were updated.</body></html>")
        elif page == "/accessfavorites/program/update_prefs_fail.html":
            self.send("<html><body>Your preferences were not updated: wrong username or password.</body></html>")
        else:
            self.send("<html><body>Not Found</body></html>", 404)

    def send(self, text, status=200, location=None):
        data = text.encode("utf-8")
        self.send_response(status)
        if location:
            self.send_header("Location", location)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    DATA = sys.argv[2]
    os.makedirs(os.path.join(DATA, "user_xmls"), exist_ok=True)
    open(os.path.join(DATA, "accounts.txt"), "a").close()
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
