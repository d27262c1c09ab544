// Stand-in for PUN classic's client API (PhotonNetwork, PhotonPlayer, Room, options): one process, rooms kept by RoomServer, replies on later engine frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Lite;

public enum PeerState { Uninitialized, PeerCreated, Connecting, Connected, JoinedLobby, Joining, Joined, Leaving, ConnectingToMasterserver, Disconnecting, Disconnected, ConnectedToMaster }

public delegate void EventCallback(byte eventCode, object content, int senderId);

public class TypedLobby { }

public class RaiseEventOptions
{
    public static readonly RaiseEventOptions Default = new RaiseEventOptions();
    public EventCaching CachingOption;
    public ReceiverGroup Receivers;
    public int[] TargetActors;
}

public class RoomOptions
{
    public bool isOpen = true;
    public bool isVisible = true;
    public int maxPlayers;
    public Hashtable customRoomProperties;
    public string[] customRoomPropertiesForLobby;
}

public class AuthenticationValues
{
    public string AuthParameters, AuthPostData;
    public void SetAuthParameters(string user, string token) { AuthParameters = "username=" + user + "&token=" + token; }
    public void SetAuthPostData(string stringData) { AuthPostData = stringData; }
}

public class RoomInfo
{
    public string name { get; internal set; }
    public Hashtable customProperties { get; internal set; } = new Hashtable();
    public bool open { get; set; } = true;
    public bool visible { get; set; } = true;
    public int maxPlayers { get; set; }
}

public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal readonly List<RoomServer.CachedEvent> cache = new List<RoomServer.CachedEvent>();
    internal readonly List<RoomServer.Instantiation> instantiations = new List<RoomServer.Instantiation>();
    internal RoomServer.Quest quest;
    internal int lastActor;
    internal bool offline;
    internal PhotonPlayer master { get { return players.OrderBy(p => p.ID).FirstOrDefault(); } }
    internal PhotonPlayer Find(int id) { return players.FirstOrDefault(p => p.ID == id); }
}

public class PhotonPlayer
{
    internal RemotePlayer remote;
    internal Room room;
    public int ID { get; internal set; }
    public string name { get; set; }
    public bool isLocal { get { return remote == null; } }
    public Hashtable customProperties { get; internal set; } = new Hashtable();
    public bool isMasterClient { get { return PhotonNetwork.offlineMode ? isLocal : PhotonNetwork.room != null && PhotonNetwork.room.master == this; } }

    internal PhotonPlayer(int id, string name) { ID = id; this.name = name; }

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        foreach (var kv in propertiesToSet.ToList())
        {
            if (kv.Value == null) customProperties.Remove(kv.Key);
            else customProperties[kv.Key] = RoomServer.Copy(kv.Value);
        }
    }

    public override string ToString() { return "#" + ID + " '" + name + "'"; }
}

// Marks the methods that another client may call by name.
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class NetworkingPeer
{
    public static bool GetMethod(MonoBehaviour monob, string methodType, out MethodInfo mi)
    {
        mi = null;
        if (monob == null || string.IsNullOrEmpty(methodType)) return false;
        for (var t = monob.GetType(); t != null && mi == null; t = t.BaseType)
            mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == methodType);
        return mi != null;
    }
}

public static class PhotonNetwork
{
    static PeerState state = PeerState.PeerCreated;
    static bool offline;
    static float serializeTimer;
    static readonly List<Action> queue = new List<Action>();
    internal static readonly List<KeyValuePair<int, GameObject>> spawned = new List<KeyValuePair<int, GameObject>>();
    internal static int spawnOwner;

    public static EventCallback OnEventCall;
    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(-1, "");
    public static Room room { get; internal set; }
    public static AuthenticationValues AuthValues { get; set; }
    public static int sendRate { get; set; } = 20;
    public static int sendRateOnSerialize { get; set; } = 10;
    public static bool isMessageQueueRunning { get; set; } = true;

    public static PeerState connectionStateDetailed
    {
        get { return offline ? (room != null ? PeerState.Joined : PeerState.ConnectedToMaster) : state; }
        internal set { state = value; }
    }

    public static bool connected
    {
        get { return offline || (state != PeerState.PeerCreated && state != PeerState.Disconnected && state != PeerState.Uninitialized); }
    }

    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline) return;
            if (value && connected) { Debug.LogError("Can't start OFFLINE mode while connected!"); return; }
            if (!value && room != null) { RoomServer.Remove(player); Cleanup(player.ID, true); room = null; }
            offline = value;
            player.ID = value ? 1 : -1;
            state = value ? PeerState.ConnectedToMaster : PeerState.Disconnected;
        }
    }

    public static bool isMasterClient { get { return player.isMasterClient; } }
    public static PhotonPlayer[] playerList { get { return room == null ? new[] { player } : room.players.OrderBy(p => p.ID).ToArray(); } }
    /// <summary>
    /// GetPing always gives 0 in this stub, whereas PUN reports the measured round-trip time to the
    /// server.
    /// </summary>
    public static int GetPing() { return 0; }

    // Host: another player; it joins the local client's room if there is one (RoomServer.AddRemotePlayer).
    public static RemotePlayer AddRemotePlayer(string name) { return RoomServer.AddRemotePlayer(name); }

    /// <summary>
    /// gameVersion is ignored in this stub, whereas PUN uses it to keep clients of different game
    /// versions apart.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (offline || (state != PeerState.PeerCreated && state != PeerState.Disconnected)) return false;
        state = PeerState.Connecting;
        Post(() =>
        {
            if (RoomServer.RefuseConnections)
            {
                state = PeerState.Disconnected;
                SendMonoMessage("OnFailedToConnectToPhoton", null);
                return;
            }
            state = PeerState.Connected;
            SendMonoMessage("OnConnectedToPhoton");
            Post(() => { if (state != PeerState.Connected) return; state = PeerState.JoinedLobby; SendMonoMessage("OnJoinedLobby"); });
        });
        return true;
    }

    public static void Disconnect()
    {
        if (offline) { offlineMode = false; return; }
        if (!connected) return;
        state = PeerState.Disconnecting;
        Post(() => Drop(null));
    }

    // Ends the session as a disconnect (cause null) or a lost connection.
    internal static void Drop(string cause)
    {
        if (room != null)
        {
            RoomServer.Remove(player);
            Cleanup(player.ID, true);
            room = null;
            player.ID = -1;
            SendMonoMessage("OnLeftRoom");
        }
        state = PeerState.Disconnected;
        if (cause != null) SendMonoMessage("OnConnectionFail", cause);
        SendMonoMessage("OnDisconnectedFromPhoton");
    }

    static bool InLobby { get { return offline ? room == null : state == PeerState.JoinedLobby || state == PeerState.ConnectedToMaster; } }

    /// <summary>
    /// typedLobby is ignored in this stub, whereas PUN creates the room in the given lobby.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!InLobby) return false;
        roomOptions = roomOptions ?? new RoomOptions();
        if (offline)
        {
            Enter(RoomServer.Create(roomName, roomOptions, true), true);
            return true;
        }
        state = PeerState.Joining;
        Post(() =>
        {
            var r = RoomServer.Create(roomName, roomOptions, false);
            if (r == null) { state = PeerState.JoinedLobby; SendMonoMessage("OnPhotonCreateRoomFailed"); }
            else Enter(r, true);
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!InLobby || offline) return false;
        state = PeerState.Joining;
        Post(() =>
        {
            var r = RoomServer.Find(roomName);
            if (r == null || !RoomServer.CanJoin(r)) { state = PeerState.JoinedLobby; SendMonoMessage("OnPhotonJoinRoomFailed"); }
            else Enter(r, false);
        });
        return true;
    }

    public static bool JoinRandomRoom() { return JoinRandomRoom(null, 0); }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        if (!InLobby) return false;
        if (offline) return CreateRoom(null, null, null);
        state = PeerState.Joining;
        Post(() =>
        {
            var r = RoomServer.Rooms(expectedCustomRoomProperties)
                .FirstOrDefault(x => x.visible && RoomServer.CanJoin(x) && (expectedMaxPlayers == 0 || x.maxPlayers == expectedMaxPlayers));
            if (r == null) { state = PeerState.JoinedLobby; SendMonoMessage("OnPhotonRandomJoinFailed"); }
            else Enter(r, false);
        });
        return true;
    }

    static void Enter(Room r, bool created)
    {
        room = r;
        if (!offline) state = PeerState.Joined;
        RoomServer.Add(r, player);
        if (created) Post(() => SendMonoMessage("OnCreatedRoom"));
        Post(() => SendMonoMessage("OnJoinedRoom"));
        RoomServer.ReplayCache(r, player);
        foreach (var i in r.instantiations.ToList()) Post(() => Spawn(i.prefab, i.position, i.rotation, i.owner));
    }

    public static bool LeaveRoom()
    {
        if (room == null) return false;
        if (offline)
        {
            RoomServer.Remove(player);
            Cleanup(player.ID, true);
            room = null;
            Post(() => SendMonoMessage("OnLeftRoom"));
            return true;
        }
        state = PeerState.Leaving;
        Post(() =>
        {
            RoomServer.Remove(player);
            Cleanup(player.ID, true);
            room = null;
            player.ID = -1;
            state = PeerState.ConnectingToMasterserver;
            SendMonoMessage("OnLeftRoom");
            Post(() => { if (state != PeerState.ConnectingToMasterserver) return; state = PeerState.JoinedLobby; SendMonoMessage("OnJoinedLobby"); });
        });
        return true;
    }

    // Patched PUN: the lobby answers with the message OnGetRooms(List<Dictionary<string, object>>).
    public static void GetRooms(Hashtable filter)
    {
        Post(() => SendMonoMessage("OnGetRooms", RoomServer.Rooms(filter).Where(r => r.visible && !r.offline).Select(RoomServer.Describe).ToList()));
    }

    /// <summary>
    /// sendReliable is ignored in this stub, whereas PUN sends the event unreliably when it is
    /// false.
    /// </summary>
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        if (room == null) return false;
        RoomServer.Raise(room, player, eventCode, eventContent, options);
        return true;
    }

    /// <summary>
    /// group is ignored in this stub, whereas PUN uses it as the interest group of the new object's
    /// views.
    /// </summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
    {
        if (room == null && !offline) { Debug.LogError("PhotonNetwork.Instantiate " + prefabName + ": not in a room"); return null; }
        if (room != null) room.instantiations.Add(new RoomServer.Instantiation { owner = player.ID, prefab = prefabName, position = position, rotation = rotation });
        return Spawn(prefabName, position, rotation, player.ID);
    }

    internal static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int owner)
    {
        Hook();
        var prefab = Resources.Load(prefabName) as GameObject;
        if (prefab == null) { Debug.LogError("PhotonNetwork.Instantiate: no prefab at Resources/" + prefabName); return null; }
        spawnOwner = owner;
        GameObject go;
        try { go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation); }
        finally { spawnOwner = 0; }
        foreach (var v in go.GetComponentsInChildren<PhotonView>(true))
            if (v.ownerId != owner) { v.ownerId = owner; v.viewID = PhotonView.NextId(owner); }
        spawned.Add(new KeyValuePair<int, GameObject>(owner, go));
        return go;
    }

    public static void Destroy(GameObject targetGo)
    {
        spawned.RemoveAll(kv => kv.Value == targetGo);
        if (targetGo != null) UnityEngine.Object.Destroy(targetGo);
    }

    internal static void Cleanup(int owner, bool all)
    {
        foreach (var kv in spawned.Where(kv => all || kv.Key == owner).ToList())
        {
            spawned.Remove(kv);
            if (kv.Value != null) UnityEngine.Object.Destroy(kv.Value);
        }
    }

    // Host side: runs a step on one of the next frames (in order), while isMessageQueueRunning.
    internal static void Post(Action a) { Hook(); queue.Add(a); }

    internal static void Hook()
    {
        EngineLoop.BeforeUpdate -= Tick;
        EngineLoop.BeforeUpdate += Tick;
    }

    internal static void ResetClient()
    {
        queue.Clear();
        spawned.Clear();
        room = null;
        offline = false;
        serializeTimer = 0;
        state = PeerState.PeerCreated;
        player = new PhotonPlayer(-1, "");
        isMessageQueueRunning = true;
    }

    static void Tick()
    {
        if (!isMessageQueueRunning) return;
        for (int n = queue.Count; n > 0 && queue.Count > 0 && isMessageQueueRunning; n--)
        {
            var a = queue[0];
            queue.RemoveAt(0);
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }
        serializeTimer += Time.deltaTime;
        if (room == null || offline || room.players.Count < 2 || serializeTimer < 1f / Math.Max(1, sendRateOnSerialize)) return;
        serializeTimer = 0;
        foreach (var v in UnityEngine.Object.FindObjectsOfType<PhotonView>())
        {
            if (!v.isMine || v.observed == null) continue;
            var s = new PhotonStream(true, null);
            v.Serialize(s, player);
            if (s.data.Count == 0) continue;
            foreach (var p in room.players.Where(p => p.remote != null)) p.remote.SerializedViews[v.viewID] = s.data.ToArray();
        }
    }

    // Calls the named method on every active MonoBehaviour, as PUN does for its callbacks.
    internal static void SendMonoMessage(string method, object arg = null)
    {
        foreach (var mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            MethodInfo mi;
            if (mb == null || !NetworkingPeer.GetMethod(mb, method, out mi)) continue;
            var n = mi.GetParameters().Length;
            try { mi.Invoke(mb, n == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }
}
