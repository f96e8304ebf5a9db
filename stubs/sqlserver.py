# A stand-in for SQL Server: speaks just enough of its wire protocol (TDS) for System.Data.SqlClient.
# Each SQL batch runs on an in-memory SQLite database loaded from SCRIPT; every value goes back as NVARCHAR text.
# No TLS, no credential check, no other message types, no error tokens.
# Usage: python3 stubs/sqlserver.py SCRIPT.sql [PORT]
import socketserver, sqlite3, struct, sys

db = sqlite3.connect(':memory:', check_same_thread=False)
db.executescript(open(sys.argv[1], encoding='utf-8').read())
done = lambda status, command, rows: struct.pack('<BHHQ', 0xFD, status, command, rows)

def query(sql):
	cursor = db.execute(sql)
	out = struct.pack('<BH', 0x81, len(cursor.description))
	for column in cursor.description:
		name = column[0].encode('utf-16-le')
		# nvarchar(max); the client rejects an all-zero collation.
		out += struct.pack('<IHBH5sB', 0, 1, 0xE7, 0xFFFF, bytes.fromhex('0904D00034'), len(name) // 2) + name
	rows = cursor.fetchall()
	for row in rows:
		out += b'\xD1'
		for value in row:
			if value is None:
				out += b'\xFF' * 8
			else:
				text = str(value).encode('utf-16-le')
				out += struct.pack('<Q', len(text)) + (struct.pack('<I', len(text)) + text if text else b'') + bytes(4)
	return out + done(0x10, 0xC1, len(rows))

class Handler(socketserver.StreamRequestHandler):
	def handle(self):
		while True:
			kind, status, data = 0, 0, b''
			while not status & 1:
				head = self.rfile.read(8)
				if len(head) < 8:
					return
				kind, status, length = struct.unpack('>BBH', head[:4])
				data += self.rfile.read(length - 8)
			if kind == 0x12:
				# Prelogin: encryption not supported, no MARS.
				reply = bytes([1, 0, 11, 0, 1, 4, 0, 12, 0, 1, 0xFF, 2, 0])
			elif kind == 0x10:
				# Login ack for TDS 7.4.
				reply = struct.pack('<BHB4sBI', 0xAD, 10, 1, bytes([0x74, 0, 0, 4]), 0, 0) + done(0, 0, 0)
			else:
				reply = query(data[struct.unpack('<I', data[:4])[0]:].decode('utf-16-le'))
			for i in range(0, len(reply), 4088):
				part = reply[i:i + 4088]
				self.wfile.write(struct.pack('>BBHHBB', 4, i + 4088 >= len(reply), len(part) + 8, 0, 1, 0) + part)

socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(('127.0.0.1', int(sys.argv[2]) if len(sys.argv) > 2 else 1433), Handler).serve_forever()
