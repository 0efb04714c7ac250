#!/usr/bin/env python3
"""Stand-in for SQL Server: enough TDS 7.4 for Mono's SqlClient to log in (any user and password)
and run SQL batches, each on one sqlite3 database that all connections share.

tds_server.py PORT [DBFILE]   listen on 127.0.0.1:PORT; DBFILE defaults to an in-memory database.
"""
import socket, sqlite3, struct, sys, threading

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
PACKET_SIZE = 4096
lock = threading.Lock()


def us(text):
    return text.encode("utf-16-le")


def b_varchar(text):
    return bytes([len(text)]) + us(text)


def done(status=0, count=0):
    return struct.pack("<BHHQ", 0xFD, status, 0, count)


def envchange(kind, new, old=b"\0"):
    body = bytes([kind]) + new + old
    return struct.pack("<BH", 0xE3, len(body)) + body


def error(message):
    body = struct.pack("<iBB", 50000, 1, 16) + struct.pack("<H", len(message)) + us(message)
    body += b_varchar("tds_server") + b_varchar("") + struct.pack("<i", 1)
    return struct.pack("<BH", 0xAA, len(body)) + body + done(0x02)


def column_type(values):
    kind = next((type(v) for v in values if v is not None), str)
    if kind is bool:
        return b"\x68\x01", lambda v: b"\x01" + bytes([v]), kind
    if kind is int:
        return b"\x26\x08", lambda v: b"\x08" + struct.pack("<q", v), kind
    if kind is float:
        return b"\x6D\x08", lambda v: b"\x08" + struct.pack("<d", v), kind
    if kind is bytes:
        return b"\xA5\x40\x1F", lambda v: struct.pack("<H", len(v)) + v, kind
    return b"\xE7\x40\x1F" + COLLATION, lambda v: struct.pack("<H", len(us(v))) + us(v), str


def result_set(names, rows):
    out = struct.pack("<BH", 0x81, len(names))
    writers = []
    for i, name in enumerate(names):
        info, write, kind = column_type([r[i] for r in rows])
        out += struct.pack("<IH", 0, 0x0001) + info + b_varchar(name)
        nulls = b"\xFF\xFF" if info[0] in (0xE7, 0xA5) else b"\x00"
        writers.append(lambda v, w=write, k=kind, n=nulls: n if v is None else w(k(v)))
    for row in rows:
        out += b"\xD1" + b"".join(w(v) for w, v in zip(writers, row))
    return out + done(0x10, len(rows))


def run_batch(db, sql):
    with lock:
        try:
            cur = db.execute(sql)
            if cur.description:
                return result_set([d[0] for d in cur.description], cur.fetchall())
            db.commit()
            return done(0x10, cur.rowcount) if cur.rowcount >= 0 else done()
        except Exception as e:
            return error(str(e))


def prelogin_reply():
    options = [(0, bytes([14, 0, 0, 0, 0, 0])), (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]
    offset, head, data = len(options) * 5 + 1, b"", b""
    for token, value in options:
        head += struct.pack(">BHH", token, offset + len(data), len(value))
        data += value
    return head + b"\xFF" + data


def login_reply():
    ack = struct.pack("<B", 1) + bytes([0x74, 0, 0, 4]) + b_varchar("tds_server") + bytes([14, 0, 0, 0])
    return (envchange(1, b_varchar("master"), b_varchar("master")) + envchange(7, bytes([5]) + COLLATION)
            + envchange(4, b_varchar(str(PACKET_SIZE)), b_varchar(str(PACKET_SIZE)))
            + struct.pack("<BH", 0xAD, len(ack)) + ack + done())


def recv_exact(conn, n):
    data = b""
    while len(data) < n:
        chunk = conn.recv(n - len(data))
        if not chunk:
            raise ConnectionError
        data += chunk
    return data


def read_message(conn):
    kind, payload = None, b""
    while True:
        kind, status, length = struct.unpack(">BBH", recv_exact(conn, 4))
        payload += recv_exact(conn, length - 4)[4:]
        if status & 0x01:
            return kind, payload


def send_message(conn, payload):
    step = PACKET_SIZE - 8
    for i in range(0, max(len(payload), 1), step):
        part = payload[i:i + step]
        last = 1 if i + step >= len(payload) else 0
        conn.sendall(struct.pack(">BBHHBB", 0x04, last, len(part) + 8, 0, 1, 0) + part)


def serve_client(conn, db):
    try:
        while True:
            kind, payload = read_message(conn)
            if kind == 0x12:
                send_message(conn, prelogin_reply())
            elif kind == 0x10:
                send_message(conn, login_reply())
            elif kind == 0x01:
                headers = struct.unpack("<I", payload[:4])[0]
                send_message(conn, run_batch(db, payload[headers:].decode("utf-16-le")))
            else:
                send_message(conn, error("tds_server: unsupported request %#x" % kind))
    except (ConnectionError, OSError):
        pass
    finally:
        conn.close()


def main(port, path=":memory:"):
    sqlite3.register_converter("BIT", lambda b: bool(int(b)))
    db = sqlite3.connect(path, check_same_thread=False, detect_types=sqlite3.PARSE_DECLTYPES)
    srv = socket.socket()
    srv.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    srv.bind(("127.0.0.1", port))
    srv.listen()
    print("SQL Server stand-in on 127.0.0.1:%d (%s)" % (port, path), flush=True)
    while True:
        conn, _ = srv.accept()
        threading.Thread(target=serve_client, args=(conn, db), daemon=True).start()


if __name__ == "__main__":
    if len(sys.argv) not in (2, 3):
        sys.exit(__doc__)
    main(int(sys.argv[1]), *sys.argv[2:])
