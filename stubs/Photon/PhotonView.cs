// Stand-in for PUN's PhotonView, PhotonStream, PhotonMessageInfo and Photon.MonoBehaviour: view ids from PhotonNetwork.Instantiate, serialization by OnPhotonSerializeView.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour { }
}

public class PhotonView : Photon.MonoBehaviour
{
    static readonly Dictionary<int, int> lastIds = new Dictionary<int, int>();
    public int ownerId;
    public int viewIdField;
    public Component observed;

    public int viewID { get { return viewIdField; } set { viewIdField = value; } }
    /// <summary>
    /// A view whose owner has left belongs to no one here, while PUN hands it to the master client.
    /// </summary>
    public bool isMine { get { return ownerId == 0 ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID; } }

    public PhotonPlayer owner
    {
        get
        {
            if (ownerId == PhotonNetwork.player.ID) return PhotonNetwork.player;
            return PhotonNetwork.room == null ? null : PhotonNetwork.room.Find(ownerId);
        }
    }

    internal static int NextId(int owner)
    {
        int n;
        lastIds.TryGetValue(owner, out n);
        lastIds[owner] = ++n;
        return owner * 1000 + n;
    }

    // A view added while PhotonNetwork.Instantiate runs belongs to that instantiation's owner.
    void Awake()
    {
        if (viewIdField == 0 && PhotonNetwork.spawnOwner != 0)
        {
            ownerId = PhotonNetwork.spawnOwner;
            viewIdField = NextId(ownerId);
        }
    }

    internal void Serialize(PhotonStream stream, PhotonPlayer sender)
    {
        var mb = observed as MonoBehaviour;
        MethodInfo mi;
        if (NetworkingPeer.GetMethod(mb, "OnPhotonSerializeView", out mi))
            mi.Invoke(mb, new object[] { stream, new PhotonMessageInfo(sender, 0, this) });
    }
}

public class PhotonStream
{
    public List<object> data;
    int read;
    public bool isWriting { get; private set; }

    public PhotonStream(bool write, object[] incomingData)
    {
        isWriting = write;
        data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public void SendNext(object obj) { if (isWriting) data.Add(obj); }
    /// <summary>
    /// Reading a writing stream, or reading past the end, gives null silently here. PUN logs an
    /// error in the first case and throws in the second.
    /// </summary>
    public object ReceiveNext() { return isWriting || read >= data.Count ? null : data[read++]; }
}

public class PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly int timestamp;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer player, int timestamp, PhotonView view)
    {
        sender = player;
        this.timestamp = timestamp;
        photonView = view;
    }
}
