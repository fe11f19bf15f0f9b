#!/usr/bin/env python3
# Stand-in for the web services the program calls at fixed addresses (analytics, update manager, share
# service with Cubify, Sketchfab, Facebook share dialog, 3DSprint, plain pages): one process, every host.
# Started by services.sh; stores what it receives under SERVICES_DATA and answers from what it stored.
import http.server, ssl, json, os, sys, re, time, uuid, hashlib, html, threading, urllib.parse

DATA = os.environ.get("SERVICES_DATA", "/tmp/syrevex-services")
LOCK = threading.RLock()
JSON_TYPE = "application/json; charset=utf-8"

def setting(name):
	# NAME=value lines of $SERVICES_DATA/settings.env, read at every request, override the environment
	try:
		with open(os.path.join(DATA, "settings.env")) as f:
			for line in f:
				k, eq, v = line.strip().partition("=")
				if eq and k == name:
					return v
	except OSError:
		pass
	return os.environ.get(name, "")

def fpath(name):
	p = os.path.join(DATA, name)
	os.makedirs(os.path.dirname(p), exist_ok=True)
	return p

def append(name, rec):
	with open(fpath(name), "a") as f:
		f.write(json.dumps(dict(rec, time=time.strftime("%Y-%m-%dT%H:%M:%S"))) + "\n")

def records(name):
	try:
		with open(os.path.join(DATA, name)) as f:
			return [json.loads(l) for l in f if l.strip()]
	except OSError:
		return []

def load(name, default):
	try:
		with open(os.path.join(DATA, name)) as f:
			return json.load(f)
	except (OSError, ValueError):
		return default

def save(name, obj):
	with open(fpath(name), "w") as f:
		json.dump(obj, f)

def store(folder, filename, data):
	name = os.path.basename(filename.replace("\\", "/")) or "file"
	with open(fpath(os.path.join(folder, name)), "wb") as f:
		f.write(data)
	return os.path.join(folder, name)

def safe(s):
	return re.sub(r"[^A-Za-z0-9._-]", "_", s) or "_"

def js(obj, status=200):
	return status, json.dumps(obj).encode(), {"Content-Type": JSON_TYPE}

def text(s, status=200):
	return status, s.encode(), {"Content-Type": "text/plain; charset=utf-8"}

def page(title, body="", head=""):
	html = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>%s</title>%s</head><body><h1>%s</h1>%s</body></html>"
	return 200, (html % (title, head, title, body)).encode(), {"Content-Type": "text/html; charset=utf-8"}

def redirect(url):
	return 302, b"", {"Location": url}

def parse_form(ctype, body):
	fields, files = {}, {}
	m = re.search(r'boundary="?([^";]+)"?', ctype)
	if "multipart/form-data" in ctype and m:
		for part in body.split(b"--" + m.group(1).strip().encode())[1:]:
			if part.startswith(b"--"):
				break
			part = part[2:] if part.startswith(b"\r\n") else part
			part = part[:-2] if part.endswith(b"\r\n") else part
			head, _, value = part.partition(b"\r\n\r\n")
			head = head.decode("utf-8", "replace")
			name, fn = re.search(r'(?:^|[;\s])name="([^"]*)"', head), re.search(r'filename="([^"]*)"', head)
			if name and fn:
				files[name.group(1)] = (fn.group(1), value)
			elif name:
				fields[name.group(1)] = value.decode("utf-8", "replace")
	elif "application/x-www-form-urlencoded" in ctype:
		fields = {k: v[0] for k, v in urllib.parse.parse_qs(body.decode("utf-8", "replace"), keep_blank_values=True).items()}
	return fields, files

# ---- analytics ------------------------------------------------------------------------------------
def analytics(r):
	if r.segs == ["v1", "sense", "analytics.event"]:
		append("analytics.jsonl", r.q)
		return js({"code": "200"})

# ---- update manager (and the Facebook logout page, on the same host) ------------------------------
def vkey(v, n=4):
	parts = [int(x) if x.isdigit() else 0 for x in v.split(".")]
	return parts + [0] * (n - len(parts))

def vendor(r):
	s = r.segs
	if s[:3] == ["v1", "update-manager2", "sense"] and len(s) >= 5:
		have, new, inst = ".".join(s[4:]), setting("UPDATE_VERSION"), setting("UPDATE_INSTALLER")
		if setting("UPDATE_FAIL") == "1":
			ans = {"status": "500", "message": "update service failure"}
		else:
			newer = bool(new) and vkey(new) > vkey(have)
			v = ((new if newer else have).split(".") + ["0", "0", "0"])[:3]
			link = "https://api.vendor.example/v1/update-manager2/download/%s/%s" % (new, os.path.basename(inst)) if newer else ""
			ans = {"status": "200", "shouldUpgrade": "1" if newer else "0", "binaryPath": link,
				"majorVersion": v[0], "minorVersion": v[1], "subVersion": v[2]}
		append("update.jsonl", {"product": s[3], "version": have, "answer": ans})
		return js(ans)
	if s[:3] == ["v1", "update-manager2", "download"] and len(s) == 5:
		inst = setting("UPDATE_INSTALLER")
		if s[3] == setting("UPDATE_VERSION") and inst and s[4] == os.path.basename(inst) and os.path.isfile(inst):
			append("update.jsonl", {"download": s[4], "version": s[3], "size": os.path.getsize(inst)})
			return 200, ("file", inst), {"Content-Type": "application/octet-stream"}
		return js({"error": "no such installer"}, 404)
	if s[:3] == ["v1", "sense", "social.fblogout"] and len(s) == 4:
		acc = accounts(s[3])
		acc.pop("facebook", None)
		save_accounts(s[3], acc)
		append("share/logouts.jsonl", {"guid": s[3], "service": "facebook"})
		return redirect("https://api.vendor.example/v1/sense/dialog.close")
	if s == ["v1", "sense", "dialog.close"]:
		return page("Signed out")

# ---- share service and Cubify -----------------------------------------------------------------------
def accounts(guid):
	return load("share/accounts/%s.json" % safe(guid), {})

def save_accounts(guid, acc):
	save("share/accounts/%s.json" % safe(guid), acc)

def share(r):
	s = r.segs
	if s[:2] != ["v1", "sense"] or len(s) < 3:
		return None
	call, guid = s[2], (s[3] if len(s) > 3 else "")
	if call in ("oauth.redirect", "dialog.close") or call.endswith((".success", ".cancel")):
		return page("Done")
	if not guid:
		return None
	save("share/last_guid.json", guid)
	acc = accounts(guid)
	if call == "social.connected":
		return js({"code": "200", "data": acc})
	if call == "social.logoutv2":
		save_accounts(guid, {})
		append("share/logouts.jsonl", {"guid": guid, "service": "all", "was": acc})
		return js({"code": "200"})
	m = re.fullmatch(r"social\.(facebook|sketchfab)\.oauth", call)
	if m:
		svc, base = m.group(1), "https://api.scanshare.example/v1/sense/social.%s.oauth" % m.group(1)
		if "cancel" in r.q:
			append("share/signins.jsonl", {"guid": guid, "service": svc, "ok": False})
			return redirect("%s.cancel/%s" % (base, guid))
		if r.q.get("username"):
			acc[svc] = {"username": r.q["username"]}
			save_accounts(guid, acc)
			append("share/signins.jsonl", {"guid": guid, "service": svc, "ok": True, "username": r.q["username"]})
			return redirect("%s.success/%s" % (base, guid))
		user = setting("FACEBOOK_USER") or "Facebook User" if svc == "facebook" else sketchfab_account()[0]
		go = "?cancel=1" if setting("FACEBOOK_CANCEL") == "1" or not user else "?" + urllib.parse.urlencode({"username": user})
		form = "<form method=\"get\"><input name=\"username\" value=\"%s\"><button>Sign in</button> <button name=\"cancel\" value=\"1\">Cancel</button></form>"
		return page("Sign in to " + svc, form % html.escape(user), "<meta http-equiv=\"refresh\" content=\"1;url=%s\">" % go)
	if call == "queue.upload" and r.method == "POST":
		if not r.files:
			return js({"code": "400", "error": "no file"}, 400)
		name, data = r.files.get("file.zip") or next(iter(r.files.values()))
		uid = uuid.uuid4().hex
		rec = {"code": "200", "id": uid, "file": name, "size": len(data)}
		append("share/uploads.jsonl", dict(rec, guid=guid, path=store("share/uploads/" + uid, name, data)))
		return js(rec)
	if call == "queue.post" and r.method == "POST":
		try:
			post = json.loads(r.fields.get("jsonData", ""))
		except ValueError:
			post = None
		data = post.get("data") if isinstance(post, dict) else None
		up = next((u for u in records("share/uploads.jsonl") if isinstance(data, dict) and u["id"] == data.get("id") and u["guid"] == guid), None)
		err = ("no jsonData" if not isinstance(post, dict) else "upload not found" if not up else
			"sketchfab not connected" if "sketchfab" not in acc else
			"facebook not connected" if post.get("sketchfabonly") != "1" and "facebook" not in acc else None)
		append("share/posts.jsonl", {"guid": guid, "post": post, "upload": up and up["id"], "accounts": acc, "error": err})
		return js({"code": "400", "error": err}) if err else text("postings")
	if call == "cubify.login" and r.method == "POST":
		user, _, pw = setting("CUBIFY_ACCOUNT").partition(":")
		ok = bool(user) and r.fields.get("username") == user and r.fields.get("password") == pw
		if ok:
			acc["cubify"] = {"username": user}
			save_accounts(guid, acc)
		append("cubify/logins.jsonl", {"guid": guid, "username": r.fields.get("username"), "ok": ok})
		return js({"code": "200" if ok else "401"})
	if call == "cubify.upload" and r.method == "POST":
		rec = {"guid": guid, "name": r.fields.get("name"), "description": r.fields.get("description")}
		if "cubify" not in acc:
			rec["code"] = "401"
		elif setting("CUBIFY_FAIL") == "1":
			rec["code"] = "500"
		elif "file" not in r.files:
			rec["code"] = "400"
		else:
			rec.update(code="200", id=uuid.uuid4().hex, username=acc["cubify"]["username"], size=len(r.files["file"][1]))
			rec["path"] = store("cubify/uploads/" + rec["id"], r.files["file"][0], r.files["file"][1])
		append("cubify/uploads.jsonl", rec)
		return js({k: rec[k] for k in ("code", "id") if k in rec})

# ---- Sketchfab ---------------------------------------------------------------------------------------
def sketchfab_account():
	return (setting("SKETCHFAB_ACCOUNT").split(":", 2) + ["", "", ""])[:3]

def sketchfab(r):
	s, (email, pw, api) = r.segs, sketchfab_account()
	if s == ["oauth2", "authorize"] and r.method == "POST":
		ok = bool(email) and r.fields.get("username") == email and r.fields.get("password") == pw
		guid = load("share/last_guid.json", "")
		if ok and guid:
			acc = accounts(guid)
			acc["sketchfab"] = {"username": email}
			save_accounts(guid, acc)
		append("sketchfab/logins.jsonl", {"username": r.fields.get("username"), "ok": ok, "guid": guid})
		return text("200" if ok else "401")
	if s == ["oauth2", "authorize"]:
		back = r.q.get("redirect_uri", "")
		if setting("SKETCHFAB_DENY") == "1" or not email:
			append("sketchfab/tokens.jsonl", {"token": None, "query": r.q, "error": "access_denied"})
			return redirect(back + "#error=access_denied")
		token, life = uuid.uuid4().hex, 2592000
		append("sketchfab/tokens.jsonl", {"token": token, "email": email, "expires": time.time() + life, "query": r.q})
		return redirect("%s#access_token=%s&expires_in=%d" % (back, token, life))
	if s == ["v2", "users", "me"]:
		kind, _, tok = r.headers.get("Authorization", "").partition(" ")
		ok = bool(email) and (kind == "Token" and tok == api or kind == "Bearer" and any(
			t["token"] == tok and t.get("email") == email and t["expires"] > time.time() for t in records("sketchfab/tokens.jsonl")))
		if not ok:
			return js({"detail": "Invalid token."}, 401)
		return js({"uid": hashlib.sha1(email.encode()).hexdigest()[:32], "username": email.split("@")[0], "email": email, "apiToken": api})
	if s in (["signup"], ["settings", "profile"]) or s[:1] == ["models"]:
		return plain(r)

def sketchfab_api(r):
	s, api = r.segs, sketchfab_account()[2]
	if s == ["v2", "models"] and r.method == "POST":
		if not api or r.fields.get("token") != api:
			return js({"detail": "Invalid token."}, 401)
		if "modelFile" not in r.files:
			return js({"detail": "modelFile is required."}, 400)
		uid, (name, data) = uuid.uuid4().hex, r.files["modelFile"]
		rec = dict(r.fields, uid=uid, file=name, size=len(data), path=store("sketchfab/models/" + uid, name, data), polls=0)
		save("sketchfab/models/%s/model.json" % uid, rec)
		append("sketchfab/models.jsonl", rec)
		return js({"uid": uid})
	if len(s) == 4 and s[:2] == ["v2", "models"] and s[3] == "status":
		model = load("sketchfab/models/%s/model.json" % safe(s[2]), None)
		if not model:
			return js({"error": "Model not found."})
		if r.q.get("token") != api:
			return js({"error": "Invalid token."})
		model["polls"] += 1
		save("sketchfab/models/%s/model.json" % model["uid"], model)
		pending = int(setting("SKETCHFAB_PENDING_POLLS") or "1")
		return js({"processing": "PENDING" if model["polls"] <= pending else "SUCCEEDED"})

# ---- Facebook share dialog -------------------------------------------------------------------------
def facebook(r):
	if r.segs == ["dialog", "share"]:
		cancel, mid = setting("FACEBOOK_CANCEL") == "1", r.q.get("href", "").rstrip("/").rsplit("/", 1)[-1]
		known = os.path.isfile(os.path.join(DATA, "sketchfab/models", safe(mid), "model.json"))
		append("facebook/shares.jsonl", {"query": r.q, "model": mid, "model_known": known, "shared": not cancel})
		return redirect(r.q.get("redirect_uri", "https://www.facebook.com/") if cancel else "https://www.facebook.com/")
	if not r.segs:
		return page("Facebook")

# ---- 3DSprint ----------------------------------------------------------------------------------------
def threedsprint(r):
	s, f = r.segs, r.fields
	if s == ["api", "v1", "authenticate"] and r.method == "POST":
		email, _, pw = setting("THREEDSPRINT_ACCOUNT").partition(":")
		ok = bool(email) and f.get("email") == email and f.get("password") == pw
		token = uuid.uuid4().hex if ok else None
		append("3dsprint/tokens.jsonl", {"email": f.get("email"), "ok": ok, "token": token})
		return js({"api_token": token}) if ok else js({"error": "Invalid email or password."}, 401)
	if s != ["api", "v1", "folders"]:
		return None
	owner = next((t["email"] for t in records("3dsprint/tokens.jsonl") if t["token"] and t["token"] == r.q.get("api_token")), None)
	if not owner:
		return js({"error": "Unauthenticated."}, 401)
	folders = [d for d in records("3dsprint/folders.jsonl") if d["owner"] == owner]
	if r.method == "GET":
		q = r.q.get("q")
		return js({"contents": [{"id": d["id"], "name": d["name"], "path": "/" + d["name"], "type": "folder"}
			for d in folders if q is None or "/" + d["name"] == q]})
	if "parent_id" in f or "file" in r.files:
		if not any(str(d["id"]) == f.get("parent_id") for d in folders):
			return js({"error": "Parent folder not found."}, 404)
		if "file" not in r.files or not f.get("name"):
			return js({"error": "name and file are required."}, 422)
		try:
			meta = json.loads(f.get("meta", ""))
		except ValueError:
			meta = f.get("meta")
		mid = len(records("3dsprint/models.jsonl")) + 1
		rec = {"id": mid, "parent_id": int(f["parent_id"]), "name": f["name"], "owner": owner, "meta": meta, "size": len(r.files["file"][1]),
			"path": store("3dsprint/models/%d" % mid, f["name"], r.files["file"][1])}
		save("3dsprint/models/%d/meta.json" % mid, meta)
		append("3dsprint/models.jsonl", rec)
		return js({"id": mid, "name": f["name"], "parent_id": rec["parent_id"], "type": "file"})
	if not f.get("name"):
		return js({"error": "name is required."}, 422)
	d = next((d for d in folders if d["name"] == f["name"]), None)
	if not d:
		d = {"id": len(records("3dsprint/folders.jsonl")) + 1, "name": f["name"], "owner": owner}
		append("3dsprint/folders.jsonl", d)
	return js({"id": d["id"], "name": d["name"], "type": "folder"})

# ---- plain pages (activation, the browser's loading page, shop, sign-up) -----------------------------
def plain(r):
	append("pages.jsonl", {"host": r.host, "path": r.url.path, "query": r.q})
	return page(r.host)

HOSTS = {
	"api.analytics-host.example": analytics, "api.vendor.example": vendor, "api.scanshare.example": share,
	"api.scanservice.example": share, "sketchfab.com": sketchfab, "api.sketchfab.com": sketchfab_api,
	"www.facebook.com": facebook, "api.3dsprint.com": threedsprint, "api.portrait-dialog.example": plain,
	"api.activation.example": plain, "www.elnetro.com": plain,
}

class Handler(http.server.BaseHTTPRequestHandler):
	protocol_version = "HTTP/1.1"
	timeout = 60

	def setup(self):
		if isinstance(self.request, ssl.SSLSocket):
			self.request.settimeout(self.timeout)
			self.request.do_handshake()
		super().setup()

	def log_message(self, fmt, *args):
		pass

	def do_GET(self):
		self.serve("GET")

	def do_POST(self):
		self.serve("POST")

	def read_body(self):
		if "chunked" in self.headers.get("Transfer-Encoding", "").lower():
			body = b""
			while True:
				n = int(self.rfile.readline().split(b";")[0].strip() or b"0", 16)
				chunk = self.rfile.read(n + 2)
				if n == 0:
					return body
				body += chunk[:-2]
		return self.rfile.read(int(self.headers.get("Content-Length") or 0))

	def serve(self, method):
		body = self.read_body()
		self.method, self.host = method, (self.headers.get("Host") or "").split(":")[0].lower()
		self.url = urllib.parse.urlsplit(self.path)
		self.segs = [urllib.parse.unquote(p) for p in self.url.path.split("/") if p]
		self.q = {k: v[0] for k, v in urllib.parse.parse_qs(self.url.query, keep_blank_values=True).items()}
		self.fields, self.files = parse_form(self.headers.get("Content-Type", ""), body)
		try:
			with LOCK:
				res = HOSTS[self.host](self) if self.host in HOSTS else None
		except Exception as e:
			res = js({"error": "stand-in failure: %r" % e}, 500)
		status, out, headers = res or js({"error": "not found"}, 404)
		with LOCK:
			append("requests.jsonl", {"method": method, "host": self.host, "path": self.path, "status": status})
		self.send_response(status)
		for k, v in headers.items():
			self.send_header(k, v)
		if isinstance(out, tuple):
			self.send_file(out[1])
		else:
			self.send_header("Content-Length", str(len(out)))
			self.end_headers()
			self.wfile.write(out)

	def send_file(self, name):
		# the installer, paced over UPDATE_DOWNLOAD_SECONDS so a download shows progress and can be cancelled
		with open(name, "rb") as f:
			data = f.read()
		self.send_header("Content-Length", str(len(data)))
		self.end_headers()
		pause, step = float(setting("UPDATE_DOWNLOAD_SECONDS") or 0) / 100, max(1, len(data) // 100)
		for i in range(0, len(data), step):
			self.wfile.write(data[i:i + step])
			self.wfile.flush()
			time.sleep(pause)

class Server(http.server.ThreadingHTTPServer):
	daemon_threads = True

def main():
	if sys.argv[1:] == ["hosts"]:
		print("\n".join(HOSTS))
		return
	tls = os.environ.get("SERVICES_TLS", os.path.join(DATA, "tls"))
	ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
	ctx.load_cert_chain(os.path.join(tls, "server.crt"), os.path.join(tls, "server.key"))
	https, plain_http = Server(("127.0.0.1", 443), Handler), Server(("127.0.0.1", 80), Handler)
	https.socket = ctx.wrap_socket(https.socket, server_side=True, do_handshake_on_connect=False)
	os.makedirs(DATA, exist_ok=True)
	threading.Thread(target=plain_http.serve_forever, daemon=True).start()
	print("services: serving https 127.0.0.1:443 and http 127.0.0.1:80, data in " + DATA, flush=True)
	https.serve_forever()

if __name__ == "__main__":
	main()
