// Stand-in for the Photon Cloud and its PUN, Realtime and Chat clients: not Photon, an in-process server
// and only the members that the game's scripts and the example call. Each Engine has its own client state;
// what a client is sent reaches it on its next frame, in order.
using System;
using DictionaryEntry = System.Collections.DictionaryEntry;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ExitGames.Client.Photon
{
    public class Hashtable : System.Collections.Hashtable { }
}

namespace Photon.Realtime
{
    public enum DisconnectCause { ExceptionOnConnect }

    public class AppSettings
    {
        public string AppIdChat;
    }

    public class RoomOptions
    {
        public byte MaxPlayers;
    }

    // One Player object stands for a client on the server and in every room it is in.
    public class Player
    {
        public string NickName = "";
        public readonly Hashtable CustomProperties = new Hashtable();
        internal readonly Queue<Action> inbox = new Queue<Action>();

        /// <summary>
        /// Writes each key into the shared Player at once, so every engine sees it immediately and
        /// no callback follows; PUN sends the change through the server, reports it with
        /// OnPlayerPropertiesUpdate, and removes a key set to null, whereas here null is stored.
        /// </summary>
        public void SetCustomProperties(Hashtable properties)
        {
            foreach (DictionaryEntry p in properties) CustomProperties[p.Key] = p.Value;
        }
    }

    public class Room
    {
        internal readonly List<Player> players = new List<Player>();
        internal readonly List<(Player sender, Action action)> buffer = new List<(Player, Action)>();
        internal byte maxPlayers;
        internal string gameVersion, level;
        internal Player master;
        internal int lastViewId = 1000;

        public int PlayerCount => players.Count;

        internal void Send(Player sender, Action action, bool buffered)
        {
            if (buffered) buffer.Add((sender, action));
            foreach (var p in players) if (p != sender) p.inbox.Enqueue(action);
        }
    }
}

namespace Photon.Pun
{
    public enum RpcTarget { All, AllBuffered }

    public class PunRPC : Attribute { }

    public class ServerSettings
    {
        public AppSettings AppSettings;
    }

    // The server: its rooms, or null while it is not started.
    public static class PhotonServer
    {
        internal static List<Room> Rooms;
        public static void Start() => Rooms = new List<Room>();
        public static void Stop() => Rooms = null;
    }

    public static class PhotonNetwork
    {
        class Client
        {
            public readonly Player LocalPlayer = new Player();
            public Room CurrentRoom;
            public bool IsConnected, AutomaticallySyncScene;
            public string GameVersion;
        }

        static readonly Dictionary<Engine, Client> clients = new Dictionary<Engine, Client>();

        static PhotonNetwork()
        {
            Engine.NetworkDispatch = engine =>
            {
                var inbox = LocalPlayer.inbox;
                while (inbox.Count > 0 && !engine.Loading) Engine.Guard(inbox.Dequeue());
            };
        }

        static Client Me => clients.TryGetValue(Engine.Current, out var c) ? c : clients[Engine.Current] = new Client();

        public static ServerSettings PhotonServerSettings = JsonSerializer.Deserialize<ServerSettings>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PhotonServerSettings.json")), new JsonSerializerOptions { IncludeFields = true });

        public static Player LocalPlayer => Me.LocalPlayer;
        public static Room CurrentRoom => Me.CurrentRoom;
        public static bool IsConnected => Me.IsConnected;
        public static bool IsMasterClient => CurrentRoom != null && CurrentRoom.master == LocalPlayer;
        public static Player[] PlayerList => CurrentRoom?.players.ToArray() ?? new Player[0];
        public static string NickName { get => LocalPlayer.NickName; set => LocalPlayer.NickName = value; }
        public static string GameVersion { get => Me.GameVersion; set => Me.GameVersion = value; }
        public static bool AutomaticallySyncScene { get => Me.AutomaticallySyncScene; set => Me.AutomaticallySyncScene = value; }

        static void Reply(Action action) => LocalPlayer.inbox.Enqueue(action);

        static void Callback(Action<MonoBehaviourPunCallbacks> call)
        {
            foreach (var c in UnityEngine.Object.FindObjectsOfType<MonoBehaviourPunCallbacks>()) call(c);
        }

        public static bool ConnectUsingSettings()
        {
            if (PhotonServer.Rooms == null) Reply(() => Callback(c => c.OnDisconnected(DisconnectCause.ExceptionOnConnect)));
            else Reply(() => { Me.IsConnected = true; Callback(c => c.OnConnectedToMaster()); });
            return true;
        }

        public static void JoinRandomRoom()
        {
            var room = PhotonServer.Rooms.Find(r => r.gameVersion == GameVersion && (r.maxPlayers == 0 || r.PlayerCount < r.maxPlayers));
            if (room == null) Reply(() => Callback(c => c.OnJoinRandomFailed(32760, "No match found")));
            else Join(room);
        }

        /// <summary>
        /// roomName is ignored and OnCreatedRoom is never called in this stub, while PUN names the
        /// room with it and calls OnCreatedRoom before OnJoinedRoom.
        /// </summary>
        public static void CreateRoom(string roomName, RoomOptions options)
        {
            var room = new Room { maxPlayers = options.MaxPlayers, gameVersion = GameVersion, master = LocalPlayer };
            PhotonServer.Rooms.Add(room);
            Join(room);
        }

        // The joiner is told first, then loads the room's level, then gets what the room has buffered.
        static void Join(Room room)
        {
            var me = LocalPlayer;
            room.Send(me, () => Callback(c => c.OnPlayerEnteredRoom(me)), false);
            room.players.Add(me);
            Reply(() =>
            {
                Me.CurrentRoom = room;
                Callback(c => c.OnJoinedRoom());
                if (AutomaticallySyncScene && room.level != null) SyncLevel(room.level);
            });
            foreach (var b in room.buffer) Reply(b.action);
        }

        static void SyncLevel(string level)
        {
            if (Engine.Current.scene != level) SceneManager.LoadScene(level);
        }

        public static void LeaveRoom()
        {
            var me = LocalPlayer;
            var room = CurrentRoom;
            room.players.Remove(me);
            room.buffer.RemoveAll(b => b.sender == me);
            if (room.master == me) room.master = room.players.FirstOrDefault();
            if (room.PlayerCount == 0) PhotonServer.Rooms.Remove(room);
            room.Send(me, () =>
            {
                foreach (var v in UnityEngine.Object.FindObjectsOfType<PhotonView>()) if (v.owner == me) UnityEngine.Object.Destroy(v.gameObject);
                Callback(c => c.OnPlayerLeftRoom(me));
            }, false);
            Reply(() => { Me.CurrentRoom = null; Callback(c => c.OnLeftRoom()); });
        }

        // From the master with AutomaticallySyncScene, the level becomes the room's and every other client follows.
        public static void LoadLevel(string levelName)
        {
            if (IsMasterClient && AutomaticallySyncScene)
            {
                CurrentRoom.level = levelName;
                CurrentRoom.buffer.Clear();
                CurrentRoom.Send(LocalPlayer, () => SyncLevel(levelName), false);
            }
            SceneManager.LoadScene(levelName);
        }

        /// <summary>
        /// rotation and group are ignored in this stub, and outside a room this throws, whereas PUN
        /// logs an error and returns null.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0)
        {
            var owner = LocalPlayer;
            int viewId = ++CurrentRoom.lastViewId;
            CurrentRoom.Send(owner, () => Spawn(prefabName, position, viewId, owner), true);
            return Spawn(prefabName, position, viewId, owner);
        }

        static GameObject Spawn(string prefabName, Vector3 position, int viewId, Player owner)
        {
            var go = Engine.Prefabs[prefabName]();
            go.SetActive(false);
            go.transform.position = position;
            var view = go.GetComponent<PhotonView>();
            view.ViewID = viewId;
            view.owner = owner;
            go.SetActive(true);
            return go;
        }
    }

    public class PhotonView : Component
    {
        public int ViewID;
        internal Player owner;

        // Scene objects belong to the room's master.
        public Player Owner => owner ?? PhotonNetwork.CurrentRoom?.master;
        public bool IsMine => Owner != null && Owner == PhotonNetwork.LocalPlayer;

        // Queued to the others first, so that what the method sends in turn reaches them after it.
        public void RPC(string methodName, RpcTarget target)
        {
            // This stub calls every method of that name on the object's MonoBehaviours without
            // arguments, whether or not it is marked PunRPC, while PUN only calls methods marked
            // PunRPC.
            int id = ViewID;
            PhotonNetwork.CurrentRoom?.Send(PhotonNetwork.LocalPlayer, () =>
            {
                var view = UnityEngine.Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.ViewID == id);
                if (view) view.Invoke(methodName);
                else Debug.Log("Received RPC \"" + methodName + "\" for viewID " + id + " but this PhotonView does not exist!");
            }, target == RpcTarget.AllBuffered);
            Invoke(methodName);
        }

        void Invoke(string methodName)
        {
            foreach (var c in gameObject.components.OfType<MonoBehaviour>().ToList()) Engine.Call(c, methodName);
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
    }
}

namespace Photon.Chat
{
    public class ChatChannel
    {
        readonly List<string> senders = new List<string>();
        readonly List<object> messages = new List<object>();

        public void Add(string sender, object message)
        {
            senders.Add(sender);
            messages.Add(message);
        }

        // One "sender: message" line each.
        public string ToStringMessages() => string.Join("\n", senders.Select((s, i) => s + ": " + messages[i]));
    }

    public class ChatClient
    {
        public readonly Dictionary<string, ChatChannel> PublicChannels = new Dictionary<string, ChatChannel>();
        public bool TryGetChannel(string channelName, out ChatChannel channel) => PublicChannels.TryGetValue(channelName, out channel);
    }
}
