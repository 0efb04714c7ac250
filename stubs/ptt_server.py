#!/usr/bin/env python3
"""Stand-in for the PTT server and for a talking phone.

serve PORT CHANNELS   listen on 127.0.0.1:PORT; number each connection, send it a srvChannel packet
                      for each "ID Name" line of CHANNELS and relay every whole packet it sends to all others.
talk PORT CHANNEL WAV connect as a phone and send an 8 kHz mono 16-bit WAV, Speex-encoded with libspeex
                      (narrowband, two 160-sample frames in each 42-byte packet), as srvVoice packets at the pace of speech.
Packets are UTF-8 text: ClassName:{json}SessionID=N;
"""
import base64, codecs, ctypes, json, socket, sys, threading, time, wave

clients = {}
lock = threading.Lock()


def packet(name, body, session):
    return ("%s:%sSessionID=%d;" % (name, json.dumps(body, ensure_ascii=False), session)).encode("utf-8")


def cut(buf):
    """Whole packets out of buf, and what is left."""
    packets = []
    while True:
        start = buf.find("SessionID=")
        end = buf.find(";", start) if start >= 0 else -1
        if end < 0:
            return packets, buf
        packets.append(buf[:end + 1])
        buf = buf[end + 1:]


def serve_client(conn, session, channels):
    with lock:
        clients[session] = conn
    try:
        for cid, name in channels:
            conn.sendall(packet("srvChannel", {"ChannelID": cid, "ChannelName": name}, session))
        rest = ""
        decoder = codecs.getincrementaldecoder("utf-8")()
        while True:
            data = conn.recv(65536)
            if not data:
                break
            packets, rest = cut(rest + decoder.decode(data))
            for p in packets:
                with lock:
                    others = [c for s, c in clients.items() if s != session]
                for c in others:
                    try:
                        c.sendall(p.encode("utf-8"))
                    except OSError:
                        pass
    except OSError:
        pass
    finally:
        with lock:
            clients.pop(session, None)
        conn.close()


def serve(port, channels_file):
    channels = []
    with open(channels_file, encoding="utf-8") as f:
        for line in f:
            if line.strip():
                cid, name = line.strip().split(None, 1)
                channels.append((int(cid), name))
    srv = socket.socket()
    srv.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    srv.bind(("127.0.0.1", port))
    srv.listen()
    print("PTT server on 127.0.0.1:%d, %d channels" % (port, len(channels)), flush=True)
    session = 0
    while True:
        conn, _ = srv.accept()
        session += 1
        threading.Thread(target=serve_client, args=(conn, session, channels), daemon=True).start()


def talk(port, channel, wav_path):
    speex = ctypes.CDLL("libspeex.so.1")
    speex.speex_lib_get_mode.restype = ctypes.c_void_p
    speex.speex_encoder_init.restype = ctypes.c_void_p
    speex.speex_encoder_init.argtypes = [ctypes.c_void_p]
    speex.speex_encoder_ctl.argtypes = [ctypes.c_void_p, ctypes.c_int, ctypes.c_void_p]
    speex.speex_encode_int.argtypes = [ctypes.c_void_p, ctypes.c_void_p, ctypes.c_void_p]
    state = speex.speex_encoder_init(speex.speex_lib_get_mode(0))
    quality = ctypes.c_int(4)  # narrowband mode 3: 20 bytes a frame
    speex.speex_encoder_ctl(state, 4, ctypes.byref(quality))  # SPEEX_SET_QUALITY
    bits = ctypes.create_string_buffer(128)
    speex.speex_bits_init(bits)

    with wave.open(wav_path) as w:
        if (w.getframerate(), w.getnchannels(), w.getsampwidth()) != (8000, 1, 2):
            sys.exit("talk needs an 8 kHz mono 16-bit WAV")
        pcm = w.readframes(w.getnframes())
    pcm += b"\0" * (-len(pcm) % 640)

    sock = socket.create_connection(("127.0.0.1", port))
    first = sock.recv(4096).decode("utf-8", "replace")
    session = int(first.split("SessionID=")[1].split(";")[0]) if "SessionID=" in first else 0
    started = time.time()
    for i in range(0, len(pcm), 640):
        speex.speex_bits_reset(bits)
        for frame in (pcm[i:i + 320], pcm[i + 320:i + 640]):
            speex.speex_encode_int(state, ctypes.create_string_buffer(frame, 320), bits)
        speex.speex_bits_insert_terminator(bits)
        out = ctypes.create_string_buffer(42)
        speex.speex_bits_write(bits, out, 42)
        sock.sendall(packet("srvVoice", {"ChannelID": channel, "Voice": base64.b64encode(out.raw).decode()}, session))
        time.sleep(max(0, started + (i + 640) / 16000.0 - time.time()))
    time.sleep(0.5)
    sock.close()


if __name__ == "__main__":
    if len(sys.argv) == 4 and sys.argv[1] == "serve":
        serve(int(sys.argv[2]), sys.argv[3])
    elif len(sys.argv) == 5 and sys.argv[1] == "talk":
        talk(int(sys.argv[2]), int(sys.argv[3]), sys.argv[4])
    else:
        sys.exit(__doc__)
