// The host's part of Unity: each scene and prefab of the game built in code, with the objects and the
// inspector values that its scripts look up (scene files are not written; art is absent).
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Chat;
using Photon.Chat.Demo;
using TheGreatParty;

// A UI button: the host presses it by its object's name, and only while it is shown.
public class Button : MonoBehaviour
{
    /// <summary>
    /// Program's click command calls this delegate on the Button it finds by object name.
    /// </summary>
    public Action onClick;
}

/// <summary>
/// Builds every scene and prefab in code on Engine.Current: a scene builder runs when a frame ends
/// with that scene pending, and a prefab builder runs on every engine each time the network spawns
/// it.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The ground is on this layer, and the walkers' collisionLayers is 1 &lt;&lt; 8 = 256, so
    /// their ground check counts only boxes on layer 8.
    /// </summary>
    const int GroundLayer = 8;

    public static void Register()
    {
        Engine.Scenes["Launcher"] = LauncherScene;
        Engine.Scenes["Room"] = RoomScene;
        Engine.Scenes["Timer"] = TimerScene;
        Engine.Scenes["Colors"] = ColorsScene;
        Engine.Scenes["Race"] = RaceScene;
        Engine.Scenes["ChatDemo"] = ChatDemoScene;
        Engine.Prefabs["RoomPlayer"] = () => { var g = Obj("RoomPlayer"); g.AddComponent<PhotonView>(); return g; };
        Engine.Prefabs["TimerPlayer"] = TimerPlayer;
        Engine.Prefabs["ColorsPlayer"] = ColorsPlayer;
        Engine.Prefabs["RacePlayer"] = RacePlayer;
    }

    static void LauncherScene()
    {
        var launcher = Obj("Launcher").AddComponent<Launcher>();
        var panel = Obj("ControlPanel");
        var nameField = Obj("Name", panel);
        nameField.AddComponent<InputField>();
        nameField.AddComponent<PlayerNameInputField>();
        Button("Connect", () => { launcher.PlayClickSound(); launcher.Connect(); }, panel);
        // controlPanel and progressLabel are filled by name through Set, which reaches non-public
        // instance fields too.
        Set(launcher, "controlPanel", panel);
        Set(launcher, "progressLabel", Label("ProgressLabel", null, "Connecting...").gameObject);
        launcher.click = Clip("click");
        launcher.clickAudioSource = Obj("ClickAudio").AddComponent<AudioSource>();
    }

    static void RoomScene()
    {
        var room = Obj("RoomManager").AddComponent<RoomManager>();
        // Asset gives only a named, inactive object; Instantiate reads its name and builds the
        // registered prefab of that name.
        room.playerPrefabs = Asset("RoomPlayer");
        room.spawnPoints = SpawnPoints();
        Action<string> play = game => { room.PlayClickSound(); room.LoadGame(game); };
        // The four game buttons start hidden, so the click command cannot press them until
        // something activates them.
        room.playShooter = Button("Shooter", () => play("Shooter"), null, false);
        room.playTimer = Button("Timer", () => play("Timer"), null, false);
        room.playColors = Button("Colors", () => play("Colors"), null, false);
        room.playRace = Button("Race", () => play("Race"), null, false);
        Button("Leave", room.LeaveRoom);
        room.click = Clip("click");
        room.clickAudioSource = Obj("ClickAudio").AddComponent<AudioSource>();
    }

    static void TimerScene()
    {
        // A fixed view ID lets an RPC find this object by number on every engine; spawned players
        // get IDs from 1001 up, since lastViewId starts at 1000 and is incremented before use, so
        // they never clash with 1 or 2.
        var winning = View<WinningTextManager>("WinningTextManager", 1);
        winning.finalTimer = Label("FinalText", null, "", false);
        winning.startingTime = 10;
        var timer = Obj("TimerManager").AddComponent<TimerManager>();
        timer.playerPrefabs = Asset("TimerPlayer");
        timer.spawnPoints = SpawnPoints();
        // Each audio source is found by its tag, and only while it is active.
        Audio("jumpAudioSource");
        Audio("endAudioSource");
        Audio("audioSource");
        Ground();
    }

    static void ColorsScene()
    {
        var colors = View<ColorsManager>("ColorsManager", 1);
        colors.startingTime = 60;
        colors.playerPrefabs = Asset("ColorsPlayer");
        colors.spawnPoints = SpawnPoints();
        // All five start inactive, so Find and FindObjectsOfType skip them and they stay unwoken
        // until something activates them.
        colors.greenScreen = Obj("GreenScreen", null, 0, 0, false);
        colors.bait1 = Obj("Bait1", null, 0, 0, false);
        colors.bait2 = Obj("Bait2", null, 0, 0, false);
        colors.bait3 = Obj("Bait3", null, 0, 0, false);
        colors.winSystem = Obj("WinSystem", null, 0, 0, false);
        // The two managers need different IDs, because an RPC goes to the first view found with
        // the matching ID.
        var winning = View<ColorsWinningTextManager>("ColorsWinningTextManager", 2);
        winning.startingTime = 60;
        winning.winSystem = colors.winSystem;
        winning.finalTimer = Label("FinalText", null, "", false);
        Audio("jumpAudioSource");
        Ground();
        Button("Leave", colors.LeaveRoom);
        Button("Room", () => colors.LoadGame("Room"));
    }

    static void RaceScene()
    {
        var race = View<RaceManager>("RaceManager", 1);
        race.playerPrefabs = Asset("RacePlayer");
        race.spawnPoint = Obj("SpawnPoint").transform;
        // The finish line sits 0.7 to the right of the spawn point, which is at the origin.
        race.endPosition = Obj("EndPosition", null, 0.7f).transform;
        // WinText is hidden together with WinCanvas, since a child counts as active only while its
        // parents are.
        race.winCanvas = Obj("WinCanvas", null, 0, 0, false);
        race.winnerText = Label("WinText", race.winCanvas);
        race.win = Clip("win");
        Audio("winAudioSource");
        Audio("wrongKeyAudioSource");
        Button("Leave", race.LeaveRoom);
        Button("Room", () => race.LoadGame("Room"));
    }

    static void ChatDemoScene()
    {
        var gui = Obj("ChatGui").AddComponent<ChatGui>();
        // The chat client starts with no channels; Program's post command adds them.
        gui.chatClient = new ChatClient();
        gui.CurrentChannelText = Label("CurrentChannel", gui.gameObject);
        foreach (var channel in new[] { "General", "Random" })
        {
            var selector = Obj("Selector" + channel).AddComponent<ChannelSelector>();
            Label("Label", selector.gameObject);
            selector.SetChannel(channel);
        }
        Obj("AppIdChecker").AddComponent<ChatAppIdCheckerUI>().Description = Label("Description", null);
    }

    static GameObject TimerPlayer()
    {
        var player = Walker<TimerPlayerScript>("TimerPlayer");
        player.countdownText = Label("Countdown", player.gameObject);
        player.end = Clip("end");
        player.music = Clip("music");
        return player.gameObject;
    }

    static GameObject ColorsPlayer()
    {
        var player = Walker<ColorsPlayerScript>("ColorsPlayer");
        player.isGuessedText = Label("Guess", player.gameObject);
        return player.gameObject;
    }

    static GameObject RacePlayer()
    {
        var g = Obj("RacePlayer");
        g.AddComponent<PhotonView>();
        var player = g.AddComponent<RacePlayerScript>();
        player.animator = g.AddComponent<Animator>();
        player.spriteRenderer = g.AddComponent<SpriteRenderer>();
        // The camera and the four arrows start hidden, and the arrows sit one unit above the
        // player.
        player.playerCamera = Obj("Camera", g, 0, 0, false);
        player.playerNameText = Label("PlayerName", g);
        player.arrowUp = Obj("ArrowUp", g, 0, 1, false);
        player.arrowRight = Obj("ArrowRight", g, 0, 1, false);
        player.arrowDown = Obj("ArrowDown", g, 0, 1, false);
        player.arrowLeft = Obj("ArrowLeft", g, 0, 1, false);
        player.wrongKey = Clip("wrongKey");
        return g;
    }

    // The Timer and Colors players share their body, camera, name and jump.
    static T Walker<T>(string name) where T : MonoBehaviour, new()
    {
        // Fields are set by name because only the type parameter is known here; if T has no field
        // of a given name, GetField returns null and Set throws.
        var g = Obj(name);
        g.AddComponent<PhotonView>();
        var player = g.AddComponent<T>();
        Set(player, "moveSpeed", 500f);
        Set(player, "jumpForce", 300f);
        // A player resting on the ground has its top at y 0, so the check point is at y -0.1,
        // inside the box, and OverlapCircle with radius 0.2 finds the ground.
        Set(player, "groundCheck", Obj("GroundCheck", g, 0, -0.1f).transform);
        Set(player, "groundCheckRadius", 0.2f);
        Set(player, "collisionLayers", (LayerMask)(1 << GroundLayer));
        Set(player, "rb", g.AddComponent<Rigidbody2D>());
        Set(player, "animator", g.AddComponent<Animator>());
        Set(player, "spriteRenderer", g.AddComponent<SpriteRenderer>());
        Set(player, "playerCamera", Obj("Camera", g, 0, 0, false));
        Set(player, "playerNameText", Label("PlayerName", g));
        Set(player, "jump", Clip("jump"));
        return player;
    }

    /// <summary>
    /// The new object joins Engine.Current's list, so each builder must run with the right engine
    /// current; the parent is set before localPosition, which is then relative to it, and
    /// deactivation comes last.
    /// </summary>
    static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0, bool active = true)
    {
        var g = new GameObject(name);
        g.transform.parent = parent?.transform;
        g.transform.localPosition = new Vector3(x, y, 0);
        if (!active) g.SetActive(false);
        return g;
    }

    // A prefab as the scene references it: only its name is read.
    static GameObject Asset(string name) => Obj(name, null, 0, 0, false);

    static T View<T>(string name, int viewId) where T : Component, new()
    {
        var g = Obj(name);
        // A scene view is given no owner, so its Owner is the room's master.
        g.AddComponent<PhotonView>().ViewID = viewId;
        return g.AddComponent<T>();
    }

    static Text Label(string name, GameObject parent, string text = "", bool active = true)
    {
        var label = Obj(name, parent, 0, 0, active).AddComponent<Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// The click command presses the first active object with this name in creation order, so if
    /// two shown buttons share a name, the one made first is pressed.
    /// </summary>
    static GameObject Button(string name, Action onClick, GameObject parent = null, bool active = true)
    {
        var g = Obj(name, parent, 0, 0, active);
        g.AddComponent<Button>().onClick = onClick;
        return g;
    }

    /// <summary>
    /// Gives two spawn points, at x -2 and x 2.
    /// </summary>
    static Transform[] SpawnPoints() => new[] { Obj("SpawnPoint1", null, -2).transform, Obj("SpawnPoint2", null, 2).transform };

    static void Audio(string tag)
    {
        var g = Obj(tag);
        g.tag = tag;
        g.AddComponent<AudioSource>();
    }

    /// <summary>
    /// A clip has only a name, which PlayOneShot prints.
    /// </summary>
    static AudioClip Clip(string name) => new AudioClip { name = name };

    static void Ground()
    {
        // At 40 by 2 and placed at y -1, the ground spans x -20 to 20 with its top at y 0, where
        // Physics2D.Step lands falling bodies.
        var ground = Obj("Ground", null, 0, -1);
        ground.layer = GroundLayer;
        ground.AddComponent<BoxCollider2D>().size = new Vector2(40, 2);
    }

    // What the inspector sets, private serialized fields too.
    static void Set(object script, string field, object value) =>
        script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(script, value);
}
