#!/usr/bin/env python3
"""A stand-in for the game's Python host GUI/API server (body tracking and match-making).

It answers the game's broadcast on UDP port 12345 of the address it is given (default 127.0.0.2, where the
example broadcasts), takes the game on a TCP port, greets it and prints its handshake, then sends each line
typed on standard input to the game as one message: Player 1:z:y:x, ROTATION:yaw:roll:mag,
CONNECTTO:ip:port:flag or CHANCE:n.
Usage: python3 stubs/host_server.py [ADDRESS]
"""
import socket
import sys
import time

address = sys.argv[1] if len(sys.argv) > 1 else "127.0.0.2"
server = socket.create_server((address, 0))
broadcasts = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
broadcasts.bind((address, 12345))
print(f"waiting for the game's broadcast on {address}:12345", flush=True)
message, game_address = broadcasts.recvfrom(1024)
print("broadcast:", message.decode(), flush=True)
word, name = message.decode().split(":")[:2]
broadcasts.sendto(f"{word}:{name}:{address}:{server.getsockname()[1]}".encode(), game_address)

game, _ = server.accept()
game.setsockopt(socket.IPPROTO_TCP, socket.TCP_NODELAY, 1)
game.sendall(b"HELLO from the host server")
print("handshake:", game.recv(1024).decode(), flush=True)
for line in sys.stdin:
    game.sendall(line.rstrip("\r\n").encode())
    print("sent:", line.rstrip("\r\n"), flush=True)
    time.sleep(0.1)  # the game reads one message at a time
