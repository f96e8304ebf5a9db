# A stand-in for the server that receives the upload: parses the multipart form and, when its token is TOKEN,
# saves map.csv and products.csv under DIR/<branch_id>/ and answers OK; a wrong token gets 403.
# Usage: python3 stubs/upload.py DIR TOKEN [PORT]
import email.parser, email.policy, http.server, os, sys

class Handler(http.server.BaseHTTPRequestHandler):
	def do_POST(self):
		body = self.rfile.read(int(self.headers['Content-Length']))
		head = 'Content-Type: ' + self.headers['Content-Type'] + '\r\n\r\n'
		form = {}
		for part in email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(head.encode() + body).iter_parts():
			form[part.get_param('name', header='content-disposition')] = part.get_payload(decode=True)
		if form['token'].decode() == sys.argv[2]:
			folder = os.path.join(sys.argv[1], form['branch_id'].decode())
			os.makedirs(folder, exist_ok=True)
			for name in 'map', 'products':
				with open(os.path.join(folder, name + '.csv'), 'wb') as f:
					f.write(form[name])
			status, text = 200, b'OK'
		else:
			status, text = 403, b'Wrong token'
		self.send_response(status)
		self.send_header('Content-Length', str(len(text)))
		self.end_headers()
		self.wfile.write(text)

http.server.HTTPServer(('127.0.0.1', int(sys.argv[3]) if len(sys.argv) > 3 else 8080), Handler).serve_forever()
