# Stand-in for SQL Server: a small TDS server that runs the T-SQL it is sent on SQLite in memory.
# Usage: sqlserver.py PORT SCRIPT.sql...
import re, socketserver, sqlite3, struct, sys, threading

db = sqlite3.connect(":memory:", check_same_thread=False)
lock = threading.Lock()
COLLATION = b"\x09\x04\xd0\x00\x34"
PRELOGIN = bytes.fromhex("00000B0006 0100110001 FF 000000000000 02")


def done(status, count):
    return struct.pack("<BHHQ", 0xFD, status, 0, count)


ACK = b"\x01\x74\x00\x00\x04\x04" + "stub".encode("utf-16le") + bytes(4)
LOGIN = b"\xe3\x08\x00\x07\x05" + COLLATION + b"\x00\xad" + struct.pack("<H", len(ACK)) + ACK + done(0, 0)


def tsql(sql):
    sql = sql.replace("NVARCHAR(MAX)", "NVARCHAR")
    top = re.search(r"SELECT\s+TOP\s+(\d+)", sql)
    return sql.replace(top.group(0), "SELECT") + " LIMIT " + top.group(1) if top else sql


def run(sql, prms):
    branch = re.match(r"(.*)IF\s*\(@@ROWCOUNT\s*=\s*0\)\s*BEGIN(.*)END\s*ELSE\s*BEGIN(.*)END", sql, re.S)
    if branch:
        sql = branch.group(3) if db.execute(tsql(branch.group(1)), prms).fetchall() else branch.group(2)
    cur = db.execute(tsql(sql), prms)
    rows = cur.fetchall()
    db.commit()
    if not cur.description:
        return done(0x10, cur.rowcount)
    ints = [any(isinstance(row[i], int) for row in rows) for i in range(len(cur.description))]
    out = struct.pack("<BH", 0x81, len(ints))
    for column, isint in zip(cur.description, ints):
        out += b"\0\0\0\0\1\0" + (b"\x26\x08" if isint else b"\xe7\x40\x1f" + COLLATION)
        out += bytes([len(column[0])]) + column[0].encode("utf-16le")
    for row in rows:
        out += b"\xd1" + b"".join(value(v, isint) for v, isint in zip(row, ints))
    return out + done(0x10, len(rows))


def value(v, isint):
    if isint:
        return b"\0" if v is None else b"\x08" + struct.pack("<q", v)
    if v is None:
        return b"\xff\xff"
    data = str(v).encode("utf-16le")
    return struct.pack("<H", len(data)) + data


def rpc(data):
    pos, prms = struct.unpack_from("<I", data)[0] + 6, {}
    while pos < len(data):
        name = data[pos + 1:pos + 1 + 2 * data[pos]].decode("utf-16le")
        pos += 2 + 2 * data[pos]
        if data[pos] == 0xE7:
            length, v = struct.unpack_from("<H", data, pos + 8)[0], None
            pos += 10
            if length != 0xFFFF:
                v = data[pos:pos + length].decode("utf-16le")
                pos += length
        else:
            length = data[pos + 2]
            v = int.from_bytes(data[pos + 3:pos + 3 + length], "little", signed=True) if length else None
            pos += 3 + length
        prms[name[1:] or len(prms)] = v
    return prms[0], prms


class Handler(socketserver.StreamRequestHandler):
    def handle(self):
        try:
            while True:
                data, last = b"", 0
                while not last & 1:
                    kind, last, length = struct.unpack(">BBH", self.rfile.read(8)[:4])
                    data += self.rfile.read(length - 8)
                if kind == 0x12:
                    out = PRELOGIN
                elif kind == 0x10:
                    out = LOGIN
                else:
                    with lock:
                        out = run(*rpc(data))
                for i in range(0, len(out), 4000):
                    chunk = out[i:i + 4000]
                    self.wfile.write(struct.pack(">BBHHBB", 4, i + 4000 >= len(out), len(chunk) + 8, 0, 1, 0) + chunk)
        except struct.error:
            pass


for script in sys.argv[2:]:
    db.executescript(tsql(open(script).read()))
socketserver.ThreadingTCPServer.allow_reuse_address = socketserver.ThreadingTCPServer.daemon_threads = True
socketserver.ThreadingTCPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
