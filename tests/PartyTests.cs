/*
 * Plays a simulated two-player session through text commands and asserts on what each player's
 * screen shows. The Party holds one game instance per screen name. Do feeds command lines to it
 * and captures console output. The lookup helpers set Engine.Current before querying, because the
 * GameObject and PhotonNetwork statics read whichever instance is current. Play scripts the common
 * setup of naming both players and connecting them, and can then have the room creator start a
 * game.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

// Every game instance shares the process's statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays through the example's scenes and reads what a player would see.
public class PartyTests
{
    /// <summary>
    /// xUnit builds a new class instance per test, so each test starts with a fresh pair of screens
    /// named "P1" and "P2".
    /// </summary>
    readonly Party party = new Party("P1", "P2");

    /// <summary>
    /// Runs each line through party.Run in order and returns everything written to Console
    /// meanwhile, so tests can assert on logged messages such as "sound jump".
    /// </summary>
    string Do(params string[] lines)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        // The finally restores the original writer even if a command throws; otherwise later
        // output would keep going to this discarded StringWriter.
        try { foreach (var line in lines) party.Run(line); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    T[] All<T>(string screen)
    {
        // FindObjectsOfType searches only the current instance, so without this switch the query
        // would return another screen's objects.
        Engine.Current = party.players[screen];
        return GameObject.FindObjectsOfType<T>();
    }

    bool Shown(string screen, string name)
    {
        Engine.Current = party.players[screen];
        return GameObject.Find(name) != null;
    }

    string Scene(string screen) => party.players[screen].scene;
    string Text(string screen, string name) => All<Text>(screen).First(t => t.gameObject.name == name).text;
    /// <summary>
    /// Picks an avatar by a name ending in "Player" and its owner's nickname, so ("P2", "Alice")
    /// gives Alice's copy as seen on Bob's screen.
    /// </summary>
    PhotonView Player(string screen, string owner) => All<PhotonView>(screen).First(v => v.gameObject.name.EndsWith("Player") && v.Owner.NickName == owner);
    /// <summary>
    /// Matches a text whose parent carries a PhotonView of the given owner, i.e. a label attached
    /// to that player's avatar.
    /// </summary>
    Text Label(string screen, string name, string owner) => All<Text>(screen).First(t => t.gameObject.name == name && t.transform.parent.GetComponent<PhotonView>().Owner.NickName == owner);

    void Play(string game)
    {
        // Each 0.2 s wait lets a connection finish before the next step, so P1 creates the room
        // and P2 joins it.
        Do("P1 name Alice", "P2 name Bob", "P1 click Connect", "wait 0.2", "P2 click Connect", "wait 0.2");
        // "Room" stops after joining; any other name is clicked on P1, which the room tests show
        // is the master.
        if (game != "Room") Do("P1 click " + game, "wait 0.2");
    }

    void BothIn(string scene)
    {
        Assert.Equal(scene, Scene("P1"));
        Assert.Equal(scene, Scene("P2"));
    }

    [Fact]
    public void TypedName_IsSaved_AndFillsTheFieldAtTheNextStart_AnEmptyOneChangesNothing()
    {
        // The random suffix keeps a name saved by an earlier run from satisfying the checks.
        string typed = "Alice" + Guid.NewGuid().ToString("N").Substring(0, 6);
        Do("P1 name " + typed);
        Assert.Contains("Player Name is null or empty", Do("P1 name"));
        Engine.Current = party.players["P1"];
        Assert.Equal(typed, PhotonNetwork.NickName);

        // A second Party stands for a restart: the saved name must refill the input field and the
        // nickname.
        var restarted = new Party("P1");
        Engine.Current = restarted.players["P1"];
        Assert.Equal(typed, GameObject.FindObjectOfType<InputField>().text);
        Assert.Equal(typed, PhotonNetwork.NickName);
    }

    [Fact]
    public void Connect_FirstCreatesTheRoom_SecondJoinsIt_AndIsTakenToTheRoom()
    {
        Play("Room");
        BothIn("Room");
        Engine.Current = party.players["P1"];
        var room = PhotonNetwork.CurrentRoom;
        Assert.True(PhotonNetwork.IsMasterClient);
        Engine.Current = party.players["P2"];
        Assert.Same(room, PhotonNetwork.CurrentRoom);
        Assert.Equal(new[] { "Alice", "Bob" }, All<PhotonView>("P1").Select(v => v.Owner.NickName).OrderBy(n => n));
    }

    [Fact]
    public void Connect_WithNoServer_GivesTheControlPanelBack()
    {
        // With the server stopped, connecting shows the progress label and then fails, which
        // should bring back the Connect control.
        PhotonServer.Stop();
        Do("P1 click Connect");
        Assert.True(Shown("P1", "ProgressLabel"));
        Assert.Contains("ExceptionOnConnect", Do("wait 0.1"));
        Assert.False(Shown("P1", "ProgressLabel"));
        Assert.True(Shown("P1", "Connect"));
    }

    [Fact]
    public void GameButtons_ShowForTheMasterFromTwoPlayers_AndTakeEveryoneToTheGame()
    {
        Do("P1 click Connect", "wait 0.2");
        Assert.False(Shown("P1", "Timer"));
        Do("P2 click Connect", "wait 0.2");
        Assert.True(Shown("P1", "Timer"));
        // P2 is not the master, so no Race button exists on its screen.
        Assert.Contains("no Race button shown", Do("P2 click Race"));
        Do("P1 click Race", "wait 0.2");
        BothIn("Race");
    }

    [Fact]
    public void Leave_TakesTheLeaverToTheLauncher_TheOtherLosesItsAvatarAndTheButtons()
    {
        Play("Room");
        Do("P2 click Leave", "wait 0.2");
        Assert.Equal("Launcher", Scene("P2"));
        Assert.Equal("Alice", Assert.Single(All<PhotonView>("P1")).Owner.NickName);
        Assert.False(Shown("P1", "Timer"));
    }

    [Fact]
    public void Timer_TheLastToPressBeforeZeroWins_ThenEveryoneIsBackInTheRoom()
    {
        Play("Timer");
        // P2 presses after P1 and the 10 s wait runs past zero, so Bob is the last presser and
        // wins; 5 more seconds return both to the room.
        Do("P1 key return", "wait 1", "P2 key return", "wait 10");
        Assert.Equal("Bob Win !!", Text("P1", "FinalText"));
        Assert.Equal("Bob Win !!", Text("P2", "FinalText"));
        Do("wait 5");
        BothIn("Room");
    }

    [Fact]
    public void Timer_WithNoPress_NobodyWins_AndEachPlayerIsTooLate()
    {
        Play("Timer");
        // 10.2 s is just past the timer's end with no press.
        Do("wait 10.2");
        Assert.Equal("Nobody Win...", Text("P2", "FinalText"));
        Assert.Equal("Too Late.", Label("P2", "Countdown", "Alice").text);
        Assert.Equal("Too Late.", Label("P1", "Countdown", "Bob").text);
    }

    [Fact]
    public void Colors_AGuessBeforeTheGreenScreenIsWrongAndFinal_AGuessDuringItWins()
    {
        Play("Colors");
        Do("P1 key return", "wait 0.1");
        var guess = Label("P2", "Guess", "Alice");
        Assert.Equal(("X", Color.red), (guess.text, guess.color));

        // The green screen appears at a time the test cannot know, so it polls in 0.02 s steps,
        // capped at 3000 steps (60 s of game time).
        for (int frame = 0; frame < 3000 && !Shown("P2", "GreenScreen"); frame++) Do("wait 0.02");
        Do("P1 key return", "P2 key return", "wait 0.1");
        Assert.Equal("Bob Win !!", Text("P1", "FinalText"));
        Assert.Equal("Bob Win !!", Text("P2", "FinalText"));
        Do("wait 5.1");
        BothIn("Room");
    }

    [Fact]
    public void Colors_WithNoGuess_NobodyWins_ThenEveryoneIsBackInTheRoom()
    {
        Play("Colors");
        Do("wait 60");
        Assert.Equal("Nobody Win...", Text("P1", "FinalText"));
        Assert.Equal("Nobody Win...", Text("P2", "FinalText"));
        Do("wait 5.1");
        BothIn("Room");
    }

    [Fact]
    public void Race_ArrowsInOrderMoveTheRacer_AWrongOneDoesNot_TheEndWins_TheNextRaceStartsOpen()
    {
        Play("Race");
        var racer = Player("P1", "Alice").transform;
        float x = racer.position.x;
        Do("P1 key up");
        // One correct arrow moves the racer 0.2 units, compared to 3 decimal places.
        Assert.Equal(x + 0.2f, racer.position.x, 3);
        Assert.True(Shown("P1", "ArrowRight") && !Shown("P1", "ArrowUp"));

        // Repeating the arrow that is already done is wrong: only a sound plays and the position
        // and shown arrow stay.
        Assert.Contains("sound wrongKey", Do("P1 key up"));
        Assert.Equal(x + 0.2f, racer.position.x, 3);
        Assert.True(Shown("P1", "ArrowRight"));

        // The remaining arrows complete the sequence, and the win text must appear on both
        // screens.
        Do("P1 key right", "P1 key down", "P1 key left", "wait 0.1");
        Assert.Equal("Alice WIN THE GAME !! GG", Text("P1", "WinText"));
        Assert.Equal("Alice WIN THE GAME !! GG", Text("P2", "WinText"));
        Do("wait 5");
        BothIn("Room");

        Do("P1 click Race", "wait 0.2");
        BothIn("Race");
        // A new race must not start with the previous race's win canvas still shown.
        Assert.False(Shown("P1", "WinCanvas") || Shown("P2", "WinCanvas"));
    }

    [Theory]
    [InlineData("Timer")]
    [InlineData("Colors")]
    public void Player_RunsRight_FlipsOnEveryScreen_JumpsOnlyFromTheGround(string game)
    {
        Play(game);
        var me = Player("P1", "Alice");
        float x = me.transform.position.x;
        Do("P1 key d 25");
        Assert.True(me.transform.position.x > x + 1);
        Assert.True(me.GetComponent<Animator>().GetBool("IsRunning"));

        Do("P1 key a", "wait 0.1");
        Assert.True(me.GetComponent<SpriteRenderer>().flipX);
        // The flip is seen on P2's copy of Alice too, not only locally.
        Assert.True(Player("P2", "Alice").GetComponent<SpriteRenderer>().flipX);

        Assert.Contains("sound jump", Do("P1 key space"));
        Do("wait 0.2");
        Assert.True(me.transform.position.y > 0.3f);
        // A second space while still airborne must not jump again.
        Assert.DoesNotContain("sound jump", Do("P1 key space"));

        Assert.Equal(Color.cyan, Label("P2", "PlayerName", "Alice").color);
        Assert.Equal(Color.white, Label("P2", "PlayerName", "Bob").color);
    }

    [Fact]
    public void ChatDemo_ASelectorShowsItsChannel_AndTheCheckerWarnsWhileNoAppIdIsSet()
    {
        Do("P1 open ChatDemo", "wait 0.1", "P1 post General hello", "P1 post General bye");
        // Selecting a channel nothing was posted to logs a failure and leaves the channel text
        // empty.
        Assert.Contains("failed to find channel: Random", Do("P1 select Random"));
        Assert.Equal("", Text("P1", "CurrentChannel"));
        Do("P1 select General");
        Assert.Equal("P1: hello\nP1: bye", Text("P1", "CurrentChannel"));

        Assert.Contains("WARNING", Text("P1", "Description"));
        // The settings are shared statics, so the finally resets the app id for the other tests.
        PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat = "an app id";
        try
        {
            Do("wait 0.1");
            Assert.Equal("", Text("P1", "Description"));
        }
        finally { PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat = ""; }
    }
}
