#!/usr/bin/env python3
"""A stand-in for the player's phone, the game's MOBILE device.

It connects to the game's device port (default 50011), sends MOBILE, then each line typed on standard input as
one message: CALORIE:n or ROTATION:yaw:roll:mag.
Usage: python3 stubs/phone.py [PORT]
"""
import socket
import sys
import time

port = int(sys.argv[1]) if len(sys.argv) > 1 else 50011
game = socket.create_connection(("127.0.0.1", port))
game.setsockopt(socket.IPPROTO_TCP, socket.TCP_NODELAY, 1)


def send(message):
    game.sendall(message.encode())
    print("sent:", message, flush=True)
    time.sleep(0.1)  # the game reads one message at a time


send("MOBILE")
for line in sys.stdin:
    send(line.rstrip("\r\n"))
