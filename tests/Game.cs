using System;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// The game binds fixed ports: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the example's scenes on the stand-in's frame loop, as the game runs, and plays the game's peers over loopback.
static class Game
{
    static readonly StringWriter log = new StringWriter();
    static int logFrom;

    static Game()
    {
        // Everything the game prints, including its errors, goes into one log for Logged to
        // search.
        Console.SetOut(log);
        Console.SetError(Console.Out);
        // The scenes must be set before any Load.
        Engine.scenes = Scenes.byIndex;
    }

    // Loads a scene as a fresh start of the game would, and runs its first frame.
    public static void Load(int scene)
    {
        // These statics outlive a test. A time scale left at 0 by a pause would keep every body
        // still in the next test.
        Engine.quit = false;
        Time.timeScale = 1;
        PlayPauseMenu.isPaused = false;
        // Console.SetOut wraps the log in a synchronized writer that locks on itself, so this lock
        // keeps the game's threads from writing while the log is read. The mark is taken before
        // the load, so the first frame's messages count.
        lock (Console.Out) logFrom = log.GetStringBuilder().Length;
        Engine.LoadScene(scene);
        Engine.Frame();
    }

    public static GameObject Find(string name) => Engine.objects.Find(o => o.name == name);

    // How often the game has logged this since it was loaded.
    public static int Logged(string text)
    {
        string since;
        lock (Console.Out) since = log.GetStringBuilder().ToString(logFrom, log.GetStringBuilder().Length - logFrom);
        // The parts minus one give the number of non-overlapping matches: "a b a" split on "a"
        // gives 3 parts, so 2 matches.
        return since.Split(text).Length - 1;
    }

    // Runs frames at the game's pace until done holds, for five seconds at most.
    public static bool Until(Func<bool> done)
    {
        // The 20 ms pause leaves the game's network threads time to act between frames. This makes
        // at most about 250 frames.
        for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 5; Thread.Sleep(20))
        {
            Engine.Frame();
            if (done()) return true;
        }
        return false;
    }

    public static TcpClient Connect(int port) => new TcpClient("127.0.0.1", port) { NoDelay = true, ReceiveTimeout = 5000 };

    // One message, given time to be read as one: the game reads whatever has come.
    public static void Send(TcpClient to, string message)
    {
        to.GetStream().Write(Encoding.ASCII.GetBytes(message));
        // Without the pause, two quick sends could arrive together and be read as one message.
        Thread.Sleep(100);
    }

    public static string Read(TcpClient from, int count)
    {
        var bytes = new byte[count];
        // ReadExactly waits for all the bytes. The 5 s ReceiveTimeout makes it throw instead of
        // hanging when the game sends too little.
        from.GetStream().ReadExactly(bytes);
        return Encoding.ASCII.GetString(bytes);
    }

    // The game's next message to the other game, its position updates passed over.
    public static string Next(TcpClient other)
    {
        for (string message; ; )
            if (!(message = Read(other, 52)).StartsWith("PLAYER")) return message.TrimEnd();
    }
}

// Plays the host server: answers the game's broadcast, takes its connection and reads its handshake.
sealed class Host : IDisposable
{
    public readonly string broadcast, handshake;
    readonly TcpClient game;

    public Host()
    {
        using var broadcasts = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 12345));
        broadcasts.Client.ReceiveTimeout = 5000;
        // Port 0 lets the system pick a free port, which is sent to the game in the answer.
        var server = new TcpListener(IPAddress.Parse("127.0.0.2"), 0);
        server.Start();
        // The game is loaded only once both sockets exist, so its first frame's broadcast and
        // connection find them.
        Game.Load(0);
        var from = new IPEndPoint(IPAddress.Any, 0);
        broadcast = Encoding.ASCII.GetString(broadcasts.Receive(ref from));
        // Another game's shutdown comes first and is passed over.
        broadcasts.Send(Encoding.ASCII.GetBytes("shutdown"), from);
        var answer = Encoding.ASCII.GetBytes($"BROADCAST:playerone:127.0.0.2:{((IPEndPoint)server.LocalEndpoint).Port}");
        broadcasts.Send(answer, answer.Length, from);
        game = Accept(server);
        Game.Send(game, "HELLO");
        var buffer = new byte[64];
        // A single Read takes the handshake, up to 64 bytes.
        handshake = Encoding.ASCII.GetString(buffer, 0, game.GetStream().Read(buffer));
    }

    public void Send(string message) => Game.Send(game, message);

    // Has the game connect to another game, as the host's match-making does; returns that other game.
    public TcpClient ConnectTo(int flag)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Send($"CONNECTTO:127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}:{flag}");
        var other = Accept(listener);
        Assert.Equal("PLAYER", Game.Read(other, 6));
        return other;
    }

    static TcpClient Accept(TcpListener listener)
    {
        // A game that never connects fails the test after 5 s instead of hanging it.
        var client = listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5)).Result;
        // Only one connection is taken from each listener.
        listener.Stop();
        client.NoDelay = true;
        client.ReceiveTimeout = 5000;
        return client;
    }

    public void Dispose() => game.Dispose();
}
