using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Jobs 1 and 7 to 12: the menus, the keyboard, the score timer, the ball, the bot and the camera.
public class GameTests
{
    [Fact]
    public void MainMenuPlayConnectsAndLoadsTheGameAndQuitQuits()
    {
        Game.Load(1);
        // One frame is enough: Engine.Frame runs a scene load asked for during a frame at that
        // frame's end, so the game scene is already built below.
        Engine.Frame("Play");
        Assert.Equal(1, Game.Logged("Python Connected"));
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Assert.NotNull(Game.Find("Player"));

        Game.Load(1);
        Engine.Frame("Quit");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void KeysSetThePlayersAnimationFlags()
    {
        Game.Load(0);
        var animator = Game.Find("Player").GetComponent<Animator>();
        // A key lasts one frame: Engine.Frame clears Input.key after the physics step, so the
        // empty frame below releases it.
        Engine.Frame("w");
        Assert.True(animator.GetBool("isMovingForward"));
        Engine.Frame();
        Assert.False(animator.GetBool("isMovingForward"));
    }

    [Fact]
    public void EscapePausesAndDullsAndThePauseMenuResumesAndExits()
    {
        Game.Load(0);
        var menu = Game.Find("Pause Menu");
        Assert.False(menu.activeInHierarchy);

        Engine.Frame("escape");
        Assert.True(menu.activeInHierarchy);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(Game.Find("Player").GetComponent<player_movements>().dullColor, Camera.main.backgroundColor);

        // Resume is clickable only while its parent, the pause menu, is shown, since Engine.Frame
        // looks buttons up among objects active in the hierarchy.
        Engine.Frame("Resume");
        Assert.False(menu.activeInHierarchy);
        Assert.Equal(1, Time.timeScale);

        // Main Menu while paused: the game loaded again runs, and its device server has the port.
        Engine.Frame("escape");
        Engine.Frame("Main Menu");
        // The scene load that Main Menu leads to ran at the end of the last frame; this empty
        // frame runs the rebuilt scene's Start methods, which the log count relies on.
        Engine.Frame();
        Assert.Equal(1, Time.timeScale);
        Assert.False(PlayPauseMenu.isPaused);
        Assert.Equal(2, Game.Logged("Device server started..."));

        Engine.Frame("escape");
        Engine.Frame("Exit");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void ScoreTimerCountsStopsOnPauseGoesOnOnPlayAndResetReloads()
    {
        Game.Load(0);
        var score = Game.Find("Score").GetComponent<Text>();
        int first = int.Parse(score.text);
        Engine.Frame();
        Assert.Equal(first + 1, int.Parse(score.text));

        Engine.Frame("Pause");
        string paused = score.text;
        Engine.Frame();
        Assert.Equal(paused, score.text);

        Engine.Frame("Play");
        Assert.NotEqual(paused, score.text);

        var timer = Game.Find("Score Timer");
        Engine.Frame("Reset");
        Assert.NotSame(timer, Game.Find("Score Timer"));
    }

    [Fact]
    public void BallStopsAtAWallWithASoundAndSoundsOnTheRacket()
    {
        Game.Load(0);
        var ball = Game.Find("Ball").GetComponent<Rigidbody>();
        // The wall at z -50 is 2 deep, so with the ball's unit box they overlap once z is below
        // -48.5; at 0.4 a frame z goes -47.4, -47.8, -48.2, -48.6, and the fourth frame reports
        // the hit.
        ball.position = new Vector3(0, 10, -47);
        ball.velocity = new Vector3(0, 0, -20);
        Assert.True(Game.Until(() => Game.Logged("Ball played a sound") == 1));
        Assert.Equal(Vector3.zero, ball.velocity);

        // The player's box is 4 high, so with the ball's box they overlap while their centres are
        // under 2.5 apart in height; 1.5 starts inside, and the next step reports it.
        ball.position = Game.Find("Player").transform.position + new Vector3(0, 1.5f, 0);
        Assert.True(Game.Until(() => Game.Logged("Ball played a sound") == 2));
    }

    [Fact]
    public void BotFollowsTheBallSidewaysAndSendsItBack()
    {
        Game.Load(0);
        var bot = Game.Find("Bot").transform;
        var ball = Game.Find("Ball").GetComponent<Rigidbody>();
        ball.position = new Vector3(5, 15, -45);
        Assert.True(Game.Until(() => bot.position.x == 5));

        // Back, away from the bot, whatever the height it comes at.
        ball.position = bot.position + new Vector3(0, 2, -1.5f);
        Engine.Frame();
        Assert.Equal(new Vector3(0, 10, -13), ball.velocity);
    }

    [Fact]
    public void CameraFollowsThePlayerAtItsOffset()
    {
        Game.Load(0);
        var camera = Game.Find("Main Camera").transform;
        Assert.Equal(Game.Find("Player").transform.position + camera.GetComponent<Follow>().offset, camera.position);
    }
}
