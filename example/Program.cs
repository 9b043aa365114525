// The start: does Unity's part for the game's scripts, on the Unity stand-in in stubs/Unity. It builds the
// scenes in code as the editor's inspector fills them, opens the main menu, runs about 50 frames a second,
// takes each line typed as one input for the next frame (a key: a d w s o p escape, or a button's name,
// which is clicked) and prints the screen in text once a second. Its argument, if any, is the device port.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// A port argument that is not a whole number throws here, before any scene is built.
if (args.Length > 0) Scenes.devicePort = int.Parse(args[0]);
// This must come before the first LoadScene, since Engine.scenes starts empty and indexing it
// would throw.
Engine.scenes = Scenes.byIndex;
// Build index 1 is the main menu, by the order of Scenes.byIndex.
Engine.LoadScene(1);
var typed = new ConcurrentQueue<string>();
// Console.ReadLine blocks, so lines are read on their own thread and passed through a thread-safe
// queue. IsBackground lets the process end while a read is still waiting. The reader stops when
// input ends and ReadLine gives null.
new Thread(() => { for (string line; (line = Console.ReadLine()) != null;) typed.Enqueue(line.Trim()); }) { IsBackground = true }.Start();
for (int frame = 1; !Engine.quit; frame++)
{
    // At most one typed line is taken per frame; lines typed faster wait for later frames. With
    // none, input stays null: no key is held and no button is clicked.
    typed.TryDequeue(out string input);
    Engine.Frame(input);
    // 50 frames of at least 20 ms each make a print about once a second, a little slower by the
    // frames' own work.
    if (frame % 50 == 0) PrintScreen();
    Thread.Sleep(20);
}
// Environment.Exit ends the process even while other threads are still running.
Environment.Exit(0);

static void PrintScreen()
{
    var screen = new StringBuilder("--- screen ---\n");
    foreach (var o in Engine.objects.Where(o => o.activeInHierarchy))
    {
        screen.Append(o.name + " " + o.transform.position);
        // Text is tried first, so an object with both components shows only the Text.
        string text = o.GetComponent<Text>()?.text ?? o.GetComponent<TextMeshProUGUI>()?.text;
        if (text != null) screen.Append(" \"" + text + "\"");
        if (o.GetComponent<Button>() is Button button) screen.Append(button.interactable ? " [button]" : " [button, off]");
        screen.AppendLine();
    }
    if (Camera.main != null) screen.AppendLine("background " + Camera.main.backgroundColor);
    Console.Write(screen);
}

public static class Scenes
{
    public static int devicePort = 50011;
    /// <summary>
    /// A position in this array is the build index the scripts load: 0 is the game and 1 the menu.
    /// Reordering it changes which scene each load builds.
    /// </summary>
    public static readonly Action[] byIndex = { Game, Menu };

    // Scene 0, the game.
    public static void Game()
    {
        var pauseMenu = new GameObject("Pause Menu");
        var calories = new GameObject("Calories").AddComponent<TextMeshProUGUI>();

        var ballObject = new GameObject("Ball") { tag = "Ball" };
        ballObject.transform.position = new Vector3(0, 15, -45);
        var ball = ballObject.AddComponent<Rigidbody>();
        ballObject.AddComponent<Collider>();
        // The ball plays its own AudioSource, so its sounds are logged as "Ball played a sound".
        ballObject.AddComponent<Ball>().audioSource = ballObject.AddComponent<AudioSource>();

        var player2 = new GameObject("Player 2").AddComponent<Rigidbody>();
        // Without this, each physics step would add gravity and the avatar would fall.
        player2.useGravity = false;
        player2.transform.position = new Vector3(0, 0, 30);

        var player = new GameObject("Player") { tag = "racket" };
        player.transform.position = new Vector3(0, 0, 7);
        player.AddComponent<Animator>();
        // With the ball's default size of 1, the boxes overlap when the centres are within 1.5 on
        // x and z and within 2.5 on y.
        player.AddComponent<Collider>().size = new Vector3(2, 4, 2);
        var movements = player.AddComponent<player_movements>();
        movements.Ball = ball;
        movements.player2 = player2;
        movements.pauseMenu = pauseMenu;
        movements.TextCalories = calories;
        movements.dullColor = new Color(0.5f, 0.5f, 0.5f, 1);
        movements.publicIP = "127.0.0.1";
        movements.broadcastIP = "127.0.0.2";
        movements.DSPort = devicePort;

        // With the ball's size of 1, it touches a wall when its centre is within 1.5 of z = ±50,
        // e.g. at z = -48.6.
        foreach (float z in new[] { -50f, 50f })
        {
            var wall = new GameObject("Wall") { tag = "wall" };
            wall.transform.position = new Vector3(0, 10, z);
            wall.AddComponent<Collider>().size = new Vector3(40, 20, 2);
        }

        var bot = new GameObject("Bot");
        bot.transform.position = new Vector3(0, 0, 40);
        bot.AddComponent<Animator>();
        var reach = bot.AddComponent<Collider>();
        // As a trigger, the bot's box gives both sides OnTriggerEnter, not OnCollisionEnter.
        reach.isTrigger = true;
        reach.size = new Vector3(4, 8, 4);
        bot.AddComponent<Bot>().ball = ballObject.transform;

        // Camera.main finds the camera by this tag; without it no background is printed.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>().backgroundColor = Color.white;
        var follow = camera.AddComponent<Follow>();
        follow.player = player.transform;
        follow.offset = new Vector3(0, 5, -10);

        var menu = new GameObject("Canvas").AddComponent<PlayPauseMenu>();
        menu.pauseMenu = pauseMenu;
        // Both scripts handle the pause menu: each button calls its method on both.
        var resume = Button("Resume", pauseMenu).onClick;
        resume.AddListener(movements.ResumeGame);
        resume.AddListener(menu.ResumeGame);
        var exit = Button("Exit", pauseMenu).onClick;
        exit.AddListener(movements.ExitGame);
        exit.AddListener(menu.ExitGame);
        var mainMenu = Button("Main Menu", pauseMenu).onClick;
        mainMenu.AddListener(movements.MainMenu);
        mainMenu.AddListener(menu.MainMenu);

        var timer = new GameObject("Score Timer").AddComponent<control>();
        timer.scoreText = new GameObject("Score").AddComponent<Text>();
        timer.playButton = Button("Play");
        timer.pauseButton = Button("Pause");
        Button("Reset").onClick.AddListener(timer.ResetTheGame);
    }

    // Scene 1, the main menu.
    public static void Menu()
    {
        var menu = new GameObject("Menu").AddComponent<MainMenu>();
        Button("Play").onClick.AddListener(menu.PlayGame);
        Button("Quit").onClick.AddListener(menu.QuitGame);
    }

    /// <summary>
    /// A click is found by the object's name, so this name is what must be typed. Under a parent,
    /// the button can be clicked only while that parent is active.
    /// </summary>
    static Button Button(string name, GameObject parent = null)
    {
        var button = new GameObject(name);
        button.transform.parent = parent?.transform;
        return button.AddComponent<Button>();
    }
}
