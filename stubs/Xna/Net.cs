// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net (the console's network session service),
// which MonoGame does not have. A plain in-process stand-in, no sockets: a session created in this
// process can be found and joined from this process, data a local gamer sends arrives in order at
// the other gamers of the session, and GamerJoined (for a gamer who joins later), GamerLeft and
// SessionEnded are raised from Update; a GamerJoined handler is told at once of the gamers already
// there, as in XNA 4.0. Enough for two Multiplayer objects to run against each other.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType { Local, SystemLink, PlayerMatch, Ranked }

    public enum SendDataOptions { None, Reliable, InOrder, ReliableInOrder, Chat }

    public enum NetworkSessionEndReason { ClientSignedOut, HostEndedSession, RemovedByHost, Disconnected }

    /// <summary>
    /// Empty in this stub, while XNA's NetworkSessionProperties holds a small indexed set of
    /// nullable integers that sessions are created and searched with. BeginFind here ignores its
    /// searchProperties argument.
    /// </summary>
    public class NetworkSessionProperties
    {
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream())
        {
        }

        public void Write(Vector3 value)
        {
            Write(value.X); Write(value.Y); Write(value.Z);
        }

        public void Write(Quaternion value)
        {
            Write(value.X); Write(value.Y); Write(value.Z); Write(value.W);
        }

        /// <summary>Hands over what was written and empties the writer for the next packet.</summary>
        internal byte[] TakePacket()
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] packet = stream.ToArray();
            stream.SetLength(0);
            return packet;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream())
        {
        }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Quaternion ReadQuaternion()
        {
            return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        internal void Fill(byte[] packet)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(packet, 0, packet.Length);
            stream.Position = 0;
        }
    }

    public class GamerCollection<T> : IEnumerable<T> where T : Gamer
    {
        internal readonly List<T> items = new List<T>();

        public int Count { get { return items.Count; } }
        public T this[int index] { get { return items[index]; } }
        public int IndexOf(T gamer) { return items.IndexOf(gamer); }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    /// <summary>A gamer as one session member sees it.</summary>
    public class NetworkGamer : Gamer
    {
        internal readonly NetworkSession member;   // the member this gamer plays in

        internal NetworkGamer(string gamertag, NetworkSession member)
        {
            Gamertag = gamertag;
            this.member = member;
        }

        public virtual bool IsLocal { get { return false; } }

        /// <summary>Packets cross no wire here.</summary>
        public TimeSpan RoundtripTime { get { return TimeSpan.Zero; } }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        readonly Queue<KeyValuePair<byte[], NetworkGamer>> inbox = new Queue<KeyValuePair<byte[], NetworkGamer>>();

        internal LocalNetworkGamer(string gamertag, NetworkSession member) : base(gamertag, member)
        {
        }

        public override bool IsLocal { get { return true; } }

        public bool IsDataAvailable
        {
            get { lock (inbox) return inbox.Count > 0; }
        }

        /// <summary>
        /// The options argument is ignored. The packet goes at once into the inbox of every other
        /// member, where XNA makes received data available only through NetworkSession.Update.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            member.Send(data.TakePacket());
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<byte[], NetworkGamer> packet;
            lock (inbox) packet = inbox.Dequeue();
            data.Fill(packet.Key);
            sender = packet.Value;
            return packet.Key.Length;
        }

        internal void Deliver(byte[] packet, NetworkGamer sender)
        {
            lock (inbox) inbox.Enqueue(new KeyValuePair<byte[], NetworkGamer>(packet, sender));
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; private set; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndedEventArgs(NetworkSessionEndReason reason) { EndReason = reason; }
        public NetworkSessionEndReason EndReason { get; private set; }
    }

    /// <summary>A session that can be joined, as a search found it.</summary>
    public class AvailableNetworkSession
    {
        internal readonly NetworkSession.Hub hub;
        internal readonly List<SignedInGamer> gamers;

        internal AvailableNetworkSession(NetworkSession.Hub hub, List<SignedInGamer> gamers)
        {
            this.hub = hub;
            this.gamers = gamers;
        }
    }

    public class AvailableNetworkSessionCollection : List<AvailableNetworkSession>
    {
    }

    /// <summary>One member's view of a session; the members of a session share its Hub.</summary>
    public class NetworkSession : IDisposable
    {
        internal class Hub
        {
            public NetworkSessionType type;
            public int maxGamers;
            public bool ended;
            public readonly List<NetworkSession> members = new List<NetworkSession>();
        }

        static readonly List<Hub> hubs = new List<Hub>();

        readonly Hub hub;
        readonly bool isHost;
        readonly Queue<Action> pendingEvents = new Queue<Action>();
        readonly Dictionary<NetworkSession, NetworkGamer> remoteViews = new Dictionary<NetworkSession, NetworkGamer>();

        EventHandler<GamerJoinedEventArgs> gamerJoined;

        /// <summary>As in XNA 4.0, a handler attached is told at once of every gamer already in the session.</summary>
        public event EventHandler<GamerJoinedEventArgs> GamerJoined
        {
            add
            {
                gamerJoined += value;
                foreach (NetworkGamer gamer in LocalGamers)
                    value(this, new GamerJoinedEventArgs(gamer));
                foreach (NetworkGamer gamer in RemoteGamers)
                    value(this, new GamerJoinedEventArgs(gamer));
            }
            remove { gamerJoined -= value; }
        }
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;
        /// <summary>
        /// Never raised in this stub, unlike XNA, which raises it when a gamer accepts an
        /// invitation.
        /// </summary>
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public GamerCollection<LocalNetworkGamer> LocalGamers { get; } = new GamerCollection<LocalNetworkGamer>();
        public GamerCollection<NetworkGamer> RemoteGamers { get; } = new GamerCollection<NetworkGamer>();
        public bool IsDisposed { get; private set; }
        public bool IsHost { get { return isHost; } }

        NetworkSession(Hub hub, SignedInGamer gamer, bool isHost)
        {
            this.hub = hub;
            this.isHost = isHost;
            lock (hubs)
            {
                LocalGamers.items.Add(new LocalNetworkGamer(gamer.Gamertag, this));
                foreach (NetworkSession other in hub.members)
                {
                    NetworkGamer joined = other.AddRemote(this);
                    other.pendingEvents.Enqueue(() => other.gamerJoined?.Invoke(other, new GamerJoinedEventArgs(joined)));
                    AddRemote(other);
                }
                hub.members.Add(this);
            }
        }

        NetworkGamer AddRemote(NetworkSession other)
        {
            NetworkGamer remote = new NetworkGamer(other.LocalGamers[0].Gamertag, other);
            remoteViews[other] = remote;
            RemoteGamers.items.Add(remote);
            return remote;
        }

        /// <summary>
        /// maxLocalGamers is ignored, and only the gamer of PlayerIndex.One joins. Neither count is
        /// range-checked here, whereas XNA throws ArgumentOutOfRangeException for counts outside
        /// its limits.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType type, int maxLocalGamers, int maxGamers)
        {
            Hub hub = new Hub { type = type, maxGamers = maxGamers };
            lock (hubs) hubs.Add(hub);
            return new NetworkSession(hub, Gamer.SignedInGamers[PlayerIndex.One], true);
        }

        public static IAsyncResult BeginFind(NetworkSessionType type, IEnumerable<SignedInGamer> localGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object state)
        {
            AvailableNetworkSessionCollection found = new AvailableNetworkSessionCollection();
            List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);
            lock (hubs)
                foreach (Hub hub in hubs)
                    if (hub.type == type && !hub.ended && hub.members.Count < hub.maxGamers)
                        found.Add(new AvailableNetworkSession(hub, gamers));
            return CompletedResult.Complete(found, callback, state);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)((CompletedResult)result).Result;
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession session, AsyncCallback callback, object state)
        {
            return CompletedResult.Complete(session, callback, state);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            AvailableNetworkSession session = (AvailableNetworkSession)((CompletedResult)result).Result;
            lock (hubs)
                if (session.hub.ended || session.hub.members.Count >= session.hub.maxGamers)
                    throw new InvalidOperationException("The session is no longer available.");
            return new NetworkSession(session.hub, session.gamers[0], false);
        }

        /// <summary>Invitations come from LIVE, which this stand-in has not, so none was accepted.</summary>
        public static IAsyncResult BeginJoinInvited(IEnumerable<SignedInGamer> localGamers, AsyncCallback callback, object state)
        {
            return CompletedResult.Complete(null, callback, state);
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            throw new InvalidOperationException("No invitation has been accepted.");
        }

        internal void Send(byte[] packet)
        {
            lock (hubs)
                foreach (NetworkSession other in hub.members)
                    if (other != this)
                        other.LocalGamers[0].Deliver((byte[])packet.Clone(), other.remoteViews[this]);
        }

        /// <summary>Raises the events that arrived since the last Update.</summary>
        public void Update()
        {
            while (true)
            {
                Action raise;
                lock (hubs)
                {
                    if (pendingEvents.Count == 0)
                        return;
                    raise = pendingEvents.Dequeue();
                }
                raise();
            }
        }

        /// <summary>Leaving as host ends the session for everyone; a client's leaving tells the others.</summary>
        public void Dispose()
        {
            lock (hubs)
            {
                if (IsDisposed)
                    return;
                IsDisposed = true;
                hub.members.Remove(this);
                if (isHost)
                {
                    hub.ended = true;
                    hubs.Remove(hub);
                }
                foreach (NetworkSession other in hub.members)
                {
                    NetworkSession o = other;
                    if (isHost)
                    {
                        o.pendingEvents.Enqueue(() => o.SessionEnded?.Invoke(o, new NetworkSessionEndedEventArgs(NetworkSessionEndReason.HostEndedSession)));
                    }
                    else
                    {
                        NetworkGamer gone = o.remoteViews[this];
                        o.RemoteGamers.items.Remove(gone);
                        o.pendingEvents.Enqueue(() => o.GamerLeft?.Invoke(o, new GamerLeftEventArgs(gone)));
                    }
                }
            }
        }
    }
}
