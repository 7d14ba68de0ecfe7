// The start: the host's part of Unity and of the Photon Cloud. Starts the stand-in server, runs one copy of
// the game a player, and plays the commands read from standard input, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Photon.Pun;
using Photon.Chat;
using Photon.Chat.Demo;
using TheGreatParty;

/// <summary>
/// Holds one Engine per player name and steps them together; each command first makes its player's
/// engine Engine.Current, because finding objects, loading scenes and creating objects all act on
/// the current engine.
/// </summary>
public class Party
{
    /// <summary>
    /// A repeated name overwrites the earlier entry, so that player's engine is no longer stepped.
    /// </summary>
    public readonly Dictionary<string, Engine> players = new Dictionary<string, Engine>();

    public Party(params string[] names)
    {
        Scenes.Register();
        // The server must exist before any engine connects, since ConnectUsingSettings answers a
        // server with no rooms list with a disconnect.
        PhotonServer.Start();
        foreach (var name in names)
        {
            // Current is set before LoadScene, which records the pending scene on the current
            // engine only.
            Engine.Current = players[name] = new Engine(name);
            SceneManager.LoadScene("Launcher");
        }
        // The first frame builds and wakes Launcher at its end, and the second runs its scripts'
        // Start and Update.
        Frames(2);
    }

    // Every instance runs, frame by frame.
    public void Frames(int count)
    {
        // Each step runs one frame of every engine in turn, and Frame makes each engine current
        // itself.
        for (int i = 0; i < count; i++)
            foreach (var engine in players.Values) engine.Frame();
    }

    public void Run(string line)
    {
        // Text after '#' is dropped, and at most three words are kept, the last with its inner
        // spaces: "P1 key space 5 # jump" gives P1, key and "space 5".
        var words = line.Split('#')[0].Split(' ', 3, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (words.Length == 0) return;
        // Seconds become frames of every engine: "wait 1.5" is 1.5 / 0.02 = 75 frames, and
        // rounding keeps a quotient just below a whole number from losing a frame.
        if (words[0] == "wait") { Frames((int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / Time.deltaTime)); return; }
        if (words[0] == "show") { Show(words[1]); return; }
        var engine = Engine.Current = players[words[0]];
        string rest = words.Length > 2 ? words[2] : "";
        switch (words[1])
        {
            case "name":
                var field = Find<InputField>();
                field.text = rest;
                field.GetComponent<PlayerNameInputField>().SetPlayerName(rest);
                break;
            case "click":
                // Only an active object of that name is found, so a hidden button reads as not
                // shown rather than being pressed.
                var button = GameObject.Find(rest)?.GetComponent<Button>();
                if (button == null) Console.WriteLine(engine.name + ": no " + rest + " button shown");
                else button.onClick();
                break;
            case "key":
                var key = rest.Split(' ');
                engine.Hold(key[0]);
                // The key counts as down only in the first of these frames, because Frame clears
                // down at its end, but it stays held through all of them: "key space 5" holds it
                // for five frames.
                Frames(key.Length > 1 ? int.Parse(key[1]) : 1);
                engine.Release(key[0]);
                break;
            case "open":
                SceneManager.LoadScene(rest);
                break;
            case "post":
                // The chat server's part: the message reaches the channel of this player's chat client.
                var post = rest.Split(' ', 2);
                // "post General hi there" files "hi there" in General under this player's name,
                // making the channel on first use; the shown text changes only when a channel is
                // shown again.
                var channels = Find<ChatGui>().chatClient.PublicChannels;
                if (!channels.ContainsKey(post[0])) channels[post[0]] = new ChatChannel();
                channels[post[0]].Add(engine.name, post[1]);
                break;
            case "select":
                foreach (var selector in GameObject.FindObjectsOfType<ChannelSelector>())
                    if (selector.Channel == rest) selector.OnPointerClick(null);
                break;
            default:
                throw new ArgumentException("unknown command: " + line);
        }
    }

    static T Find<T>() => GameObject.FindObjectOfType<T>() ?? throw new InvalidOperationException(typeof(T).Name + " is not shown");

    void Show(string name)
    {
        var engine = Engine.Current = players[name];
        Console.WriteLine(name + " in " + engine.scene);
        foreach (var text in GameObject.FindObjectsOfType<Text>())
            Console.WriteLine("  " + text.gameObject.name + ": " + text.text);
        foreach (var view in GameObject.FindObjectsOfType<PhotonView>())
        {
            var p = view.transform.position;
            // The null-conditional on Owner prints an empty name for a view with no owner and no
            // room.
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0} of {1} at ({2:0.0}, {3:0.0})", view.gameObject.name, view.Owner?.NickName, p.x, p.y));
        }
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        var party = new Party(args.Length > 0 ? args : new[] { "P1", "P2" });
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length > 0 && !line.StartsWith("#")) Console.WriteLine("> " + line);
            // A failing command prints only its exception's message, and reading goes on with the
            // next line.
            try { party.Run(line); }
            catch (Exception e) { Console.WriteLine(e.Message); }
        }
    }
}
