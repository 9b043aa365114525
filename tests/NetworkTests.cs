/*
 * Plays the game's peers over loopback: Host answers the game's UDP broadcast and keeps its TCP
 * link, a client on Scenes.devicePort plays the phone, and Host.ConnectTo gives the other player's
 * game. Each test sends ASCII messages, then runs frames with Game.Until until objects, velocities
 * or the log show the game's answer.
 */
using TMPro;
using UnityEngine;
using Xunit;

// Jobs 2 to 6: the host server, the phone and the other player, each played by the test over loopback.
public class NetworkTests
{
    [Fact]
    public void GameBroadcastsConnectsToTheHostAndSendsItsHandshake()
    {
        using var host = new Host();
        Assert.Matches(@"^BROADCAST:playerone:127\.0\.0\.1:\d+$", host.broadcast);
        Assert.Equal($"1:22:-22:-45:45:{Scenes.devicePort}", host.handshake);
    }

    [Fact]
    public void HostsBodyTrackingMovesThePlayer()
    {
        using var host = new Host();
        // Worked cases: a last field of 0.3 is expected to put the player at x 0.7, and 1, in the
        // next test, at x 0; z comes out as -30.
        host.Send("Player 1:-30:0:0.3");
        var player = Game.Find("Player").transform;
        Assert.True(Game.Until(() => (player.position - new Vector3(0.7f, 0, -30)).magnitude < 0.01f));
    }

    [Fact]
    public void PhoneShowsCaloriesSwingsWhenDueAndOutlivesAMalformedMessage()
    {
        using var host = new Host();
        host.Send("Player 1:-30:0:1");
        var player = Game.Find("Player").transform;
        Assert.True(Game.Until(() => (player.position - new Vector3(0, 0, -30)).magnitude < 0.01f));
        using var phone = Game.Connect(Scenes.devicePort);
        // Game.Send pauses 100 ms after each message, so MOBILE and the calorie value are read
        // apart.
        Game.Send(phone, "MOBILE");
        Game.Send(phone, "CALORIE:42");
        var calories = Game.Find("Calories").GetComponent<TextMeshProUGUI>();
        Assert.True(Game.Until(() => calories.text == "Calories=42"));

        // The ball near the player makes a swing due; the phone's rotation then hits it that way.
        var ball = Game.Find("Ball").GetComponent<Rigidbody>();
        ball.position = player.position + new Vector3(0, 2, 0);
        ball.velocity = Vector3.zero;
        Assert.True(Game.Until(() => player.GetComponent<player_movements>().forceflag == 1));
        Game.Send(phone, "ROTATION:180:0:1");
        Assert.True(Game.Until(() => Game.Logged("ball force : 0 0 25") == 1));
        Assert.True(ball.velocity.z > 100);

        Game.Send(phone, "CALORIE:many");
        Assert.True(Game.Until(() => Game.Logged("Error reading data from client") == 1));
        // After the malformed message the game takes a new phone connection on the same port, and
        // its calories still reach the text.
        using var next = Game.Connect(Scenes.devicePort);
        Game.Send(next, "MOBILE");
        Game.Send(next, "CALORIE:7");
        Assert.True(Game.Until(() => calories.text == "Calories=7"));
    }

    [Fact]
    public void TwoGamesExchangePositionsAndBallHits()
    {
        using var host = new Host();
        using var other = host.ConnectTo(0);
        // Messages to the other game are 52 characters of fixed width: signed fields with two
        // decimals and a tail of 24 zeros.
        Assert.Equal("PLAYER:+00.00:+00.00:-07.00:000000000000000000000000", Game.Read(other, 52));
        var ball = Game.Find("Ball").GetComponent<Rigidbody>();
        Assert.True(Game.Until(() => ball.position.z == 45));

        Game.Send(other, "PLAYER:+05.00:+00.00:+30.00:000000000000000000000000");
        var avatar = Game.Find("Player 2").transform;
        Assert.True(Game.Until(() => (avatar.position - new Vector3(5, 0, 30)).magnitude < 0.01f));

        Game.Send(other, "BALL:+001.00:+010.00:+020.00:+000.00:+000.00:-010.00");
        Assert.True(Game.Until(() => ball.velocity.z == -10));
    }

    [Fact]
    public void EachFaultGivesTheOpponentOnePointAndPutsTheBallBack()
    {
        using var host = new Host();
        using var other = host.ConnectTo(0);
        var ball = Game.Find("Ball").GetComponent<Rigidbody>();
        Assert.True(Game.Until(() => Game.Find("Player").GetComponent<player_movements>().cflag == 2));

        int points = 0;
        foreach (var (at, rule) in new[]
        {
            (new Vector3(0, 2, 0), "NET HIT"),
            (new Vector3(5, 0.4f, 10), "Opponent GROUND HIT"),
            (new Vector3(0, 55, 10), "CEIL HIT"),
            (new Vector3(20, 10, 10), "LEFT OR RIGHT BOUNDARY HIT"),
        })
        {
            ball.position = at;
            ball.velocity = Vector3.zero;
            Engine.Frame();
            Assert.Equal(1, Game.Logged(rule));
            // Points are formatted to three digits, so the first fault gives SCORE:001:; Game.Next
            // passes over any PLAYER updates sent in between.
            Assert.Equal($"SCORE:{++points:000}:", Game.Next(other));
            // Each fault puts the ball back at z -45 before the next case starts.
            Assert.Equal(-45f, ball.position.z);
        }

        // Once this game serves, the back line counts: the serve stands on it.
        host.Send("CHANCE:1");
        Assert.True(Game.Until(() => Game.Logged("BALL CROSSED BACK LINE") == 1));
        Assert.Equal("SCORE:005:", Game.Next(other));
        Assert.Equal(45f, ball.position.z);

        ball.position = new Vector3(0, 0.4f, -38);
        Engine.Frame();
        Assert.Equal(1, Game.Logged("BALL FELL AFTER IMG LINE"));
        Assert.Equal("SCORE:006:", Game.Next(other));
        Assert.Equal(45f, ball.position.z);
    }
}
