using System;
using System.IO;
using System.Diagnostics;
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
    static int logFrom, devicePort = 50100;

    static Game()
    {
        // Each game keeps a pool thread in its device listener's accept loop for good.
        ThreadPool.SetMinThreads(64, 64);
        Console.SetOut(log);
        Console.SetError(Console.Out);
        Engine.scenes = Scenes.byIndex;
    }

    // Loads a scene as a fresh start of the game would, and runs its first frame. Each game takes a new
    // device port: a game that is gone keeps its device listener open, as it does in Unity.
    public static void Load(int scene)
    {
        Engine.quit = false;
        Time.timeScale = 1;
        PlayPauseMenu.isPaused = false;
        Scenes.devicePort = ++devicePort;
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
        return since.Split(text).Length - 1;
    }

    // Runs frames at the game's pace until done holds, for five seconds at most.
    public static bool Until(Func<bool> done)
    {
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
        Thread.Sleep(100);
    }

    public static string Read(TcpClient from, int count)
    {
        var bytes = new byte[count];
        from.GetStream().ReadExactly(bytes);
        return Encoding.ASCII.GetString(bytes);
    }

    // The other game, connected to this one's device port.
    public static TcpClient Opponent()
    {
        var other = Connect(Scenes.devicePort);
        Send(other, "PLAYER");
        Assert.StartsWith("PLAYER:", Read(other, 52));
        return other;
    }
}
