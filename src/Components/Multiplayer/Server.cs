/*
 * Hosts a multiplayer session over Lidgren and mirrors the objects of each sector to the remote
 * players in it. The constructor registers a Translate method for each message type, and data
 * messages are dispatched on a leading string tag. Objects get a tracking id when they are first
 * broadcast. The same counter, mTrackingIdentifier, also numbers each player's ship, so one id
 * names one object on the host and on every client. Adds and removes are pushed as they happen
 * through the sector events hooked in NotifySectorAdded, while Update sends the state of every
 * tracked object in occupied sectors on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lidgren.Network;
using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships.Shots;

namespace SpaceSalvagerBeta.Components.Multiplayer
{
    public class Server : Entity
    {
        /// <summary>
        /// Value type, so a copy read from mPlayers or returned by FindPlayer changes nothing in
        /// the list; PlayerChanged replaces the whole element for this reason.
        /// </summary>
        public struct PlayerInfo
        {
            private NetConnection mConnection;

            public NetConnection Connection
            {
                get { return mConnection; }
            }
            private string mSector;

            public string Sector
            {
                get { return mSector; }
                set { mSector = value; }
            }
            private string mName;

            public string Name
            {
                get { return mName; }
            }
            private long mShipIdentifier;

            /// <summary>
            /// Reserved from the shared counter when the connection is approved; a ship is tracked
            /// under it only while the player is in space.
            /// </summary>
            public long ShipIdentifier
            {
                get { return mShipIdentifier; }
                set { mShipIdentifier = value; }
            }

            public PlayerInfo(NetConnection connection, string name, string sector, long ship_identifier)
            {
                mConnection = connection;
                mSector = sector;
                mName = name;
                mShipIdentifier = ship_identifier;
            }
        }

        /// <summary>
        /// The host counts as one of the 64, which is why the configuration allows one fewer
        /// connection and discovery replies add one back.
        /// </summary>
        private const int MaxPlayers = 64;

        private List<PlayerInfo> mPlayers;
        /// <summary>
        /// Shared source of tracking ids for both objects and player ships; starting at -1 makes
        /// the first Interlocked.Increment yield 0.
        /// </summary>
        private long mTrackingIdentifier;

        private NetServer NetServer
        {
            get
            {
                return Peer as NetServer;
            }
        }

        public Server(SalvagerGame game, Objects.LocalPlayer player)
            : base(game, player)
        {
            mPlayers = new List<PlayerInfo>();
            mTrackingIdentifier = -1;

            // Each handler reads its payload from the start in a fixed field order, which has to
            // match the order the clients write in.
            AddMessageTranslator(TranslateConnectionApproval, NetIncomingMessageType.ConnectionApproval);
            AddMessageTranslator(TranslateData, NetIncomingMessageType.Data);
            AddMessageTranslator(TranslateDiscoveryRequest, NetIncomingMessageType.DiscoveryRequest);
            AddMessageTranslator(TranslateStatusChanged, NetIncomingMessageType.StatusChanged);

            NetPeerConfiguration config = new NetPeerConfiguration(Managers.Configuration.GameTitle);
            config.Port = player.Player.Port;

            config.EnableMessageType(NetIncomingMessageType.DiscoveryRequest);
            config.EnableMessageType(NetIncomingMessageType.ConnectionApproval);

            config.MaximumConnections = MaxPlayers - 1;

            config.EnableUPnP = true;

            SetPeer(new NetServer(config));

            // Sectors made before hosting; GetSpace notifies the ones made later.
            foreach (Microsoft.Xna.Framework.GameComponent component in game.Components)
                if (component is Space.Space)
                    NotifySectorAdded((Space.Space)component);
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Sends whatever is still queued, such as the UPDATE_OBJECT messages built on the
            // previous call, before base.Update runs.
            NetServer.FlushSendQueue();

            base.Update(gameTime);

            // Distinct names of sectors holding at least one remote player; sectors with none get
            // no updates at all.
            List<string> SectorsWithPlayers = new List<string>();

            foreach (PlayerInfo p_info in mPlayers)
            {
                if (!SectorsWithPlayers.Contains(p_info.Sector))
                    SectorsWithPlayers.Add(p_info.Sector);
            }

            foreach (Microsoft.Xna.Framework.GameComponent component in Game.Components)
            {
                Space.Space current = component as Space.Space;

                if (current != null && SectorsWithPlayers.Contains(current.Sector.Name))
                {
                    List<NetOutgoingMessage> messages = new List<NetOutgoingMessage>();
                    foreach (GameObject object_ in current.FindObjectByType(typeof(GameObject)))
                    {
                        // An untracked object has no id on the clients, so it can't be addressed
                        // and is skipped.
                        if (!ObjectTracked(object_))
                            continue;

                        NetOutgoingMessage msg_out = NetServer.CreateMessage();
                        msg_out.Write("UPDATE_OBJECT");
                        msg_out.Write(GetTrackedObject(object_).Value);
                        object_.GetUpdateNetworkStream(msg_out);
                        messages.Add(msg_out);
                    }
                    // Unlike adds and removes, updates go to every player in the sector, including
                    // the player whose ship the object is.
                    SendMessages(messages.ToArray(), current.Sector.Name);
                }
            }
        }

        /// <summary>
        /// Call once per Space, because each call subscribes another pair of handlers.
        /// </summary>
        public void NotifySectorAdded(Space.Space space)
        {
            space.ObjectAdded += (sender, args) =>
            {
                // The sector name comes from casting sender to Space, so these events have to be
                // raised by the Space itself.
                if (IsOfTrackableType(args.Object.GetType()))
                    BroadcastAddObject(args.Object, (sender as Space.Space).Sector.Name);
            };

            space.ObjectRemoved += (sender, args) =>
            {
                if (IsOfTrackableType(args.Object.GetType()))
                    BroadcastRemoveObject(args.Object, (sender as Space.Space).Sector.Name);
            };

            // Objects already there are tracked too, so the players who arrive get them.
            foreach (GameObject object_ in space.FindObjectByType(typeof(GameObject)))
                if (IsOfTrackableType(object_) && !ObjectTracked(object_))
                    BroadcastAddObject(object_, space.Sector.Name);
        }

        private void TranslateConnectionApproval(NetIncomingMessage msg)
        {
            // Every request is approved. The hail carries the player's name and then the sector,
            // read in that order, and the ship id comes from the same counter as object ids so the
            // two never clash.
            msg.SenderConnection.Approve();
            mPlayers.Add(new PlayerInfo(msg.SenderConnection, msg.ReadString(), msg.ReadString(), System.Threading.Interlocked.Increment(ref mTrackingIdentifier)));
        }

        private void TranslateData(NetIncomingMessage msg)
        {
            // A tag not listed below is ignored.
            switch (msg.ReadString())
            {
                case "PLAYER_CHANGED":
                    PlayerChanged(msg);
                    break;
                case "PLAYER_UPDATE":
                    PlayerUpdate(msg);
                    break;

                case "POPULATION_REQUEST":
                    PopulationRequest(msg);
                    break;

                case "ADD_OBJECT":
                    {
                        string sector = msg.ReadString();
                        // Adding the object raises ObjectAdded, whose handler from
                        // NotifySectorAdded tracks it if its type is trackable and forwards it to
                        // the other players in the sector.
                        Game.GetSpace(sector).AddGameObject(CreateObject(msg, sector));
                    }
                    break;
            }
        }

        private void TranslateDiscoveryRequest(NetIncomingMessage msg)
        {
            // The counts include the host: a server with 3 remote players answers 4 of 64.
            NetOutgoingMessage msg_out = NetServer.CreateMessage();
            {
                msg_out.Write(NetServer.Configuration.AppIdentifier);
                msg_out.Write(NetServer.ConnectionsCount + 1);
                msg_out.Write(NetServer.Configuration.MaximumConnections + 1);
                msg_out.WriteTime(false);
            }
            NetServer.SendDiscoveryResponse(msg_out, msg.SenderEndPoint);
        }

        private void BroadcastRemoveObject(GameObject obj, string sector)
        {
            long? tracking_id = GetTrackedObject(obj);
            if (tracking_id == null)
                return;

            NetOutgoingMessage msg_out = NetServer.CreateMessage();
            msg_out.Write("REMOVE_OBJECT");
            msg_out.Write(sector);
            msg_out.Write(tracking_id.Value);

            SendMessages(msg_out, sector, obj);
            // Tracking is dropped only after the message already holds the id.
            RemoveTrackedObject(obj);
        }

        private void BroadcastAddObject(GameObject obj, string sector)
        {
            // A remote player's ship keeps the id of its player.
            long ident = GetTrackedObject(obj) ?? System.Threading.Interlocked.Increment(ref mTrackingIdentifier);
            // Keeps a ship already tracked under its player's id from being added a second time.
            if (!ObjectTracked(obj))
                AddTrackedObject(obj, ident);

            NetOutgoingMessage msg_out = NetServer.CreateMessage();
            msg_out.Write("ADD_OBJECT");
            msg_out.Write(sector);
            msg_out.Write(ident);
            obj.GetCreationNetworkStream(msg_out);

            SendMessages(msg_out, sector, obj);
        }

        private void PlayerChanged(NetIncomingMessage msg)
        {
            // Handles a player changing sector or leaving space. The message carries the new
            // sector, a state string and, for IN_SPACE, the ship's creation data. The old ship
            // leaves its previous sector, the record is rebuilt with the new sector, and the ship
            // is recreated there.
            for (int i = 0; i < mPlayers.Count; i++)
            {
                if (mPlayers[i].Connection == msg.SenderConnection)
                {
                    GameObject tracked;

                    tracked = GetTrackedObject(mPlayers[i].ShipIdentifier);
                    if (tracked != null)
                    {
                        Game.GetSpace(mPlayers[i].Sector).RemoveGameObject(tracked);
                        RemoveTrackedObject(tracked);
                    }

                    // The list holds structs, so the element is replaced as a whole; setting a
                    // property on mPlayers[i] wouldn't compile.
                    mPlayers[i] = new PlayerInfo(msg.SenderConnection, mPlayers[i].Name, msg.ReadString(), mPlayers[i].ShipIdentifier);

                    if (msg.ReadString() == "IN_SPACE")
                    {
                        tracked = CreateObject(msg, mPlayers[i].Sector);
                        // Tracked under the player's id before it is added, so the ObjectAdded
                        // broadcast reuses that id and leaves this player out as the ship's owner.
                        AddTrackedObject(tracked, mPlayers[i].ShipIdentifier);
                        Game.GetSpace(mPlayers[i].Sector).AddGameObject(tracked);

                        // FLUSH_SECTOR carries the sector and the player's own ship id; the
                        // sector's other tracked objects then follow as ADD_OBJECT messages to
                        // this player only.
                        NetOutgoingMessage msg_out = NetServer.CreateMessage();
                        msg_out.Write("FLUSH_SECTOR");
                        msg_out.Write(mPlayers[i].Sector);
                        msg_out.Write(mPlayers[i].ShipIdentifier);
                        NetServer.SendMessage(msg_out, mPlayers[i].Connection, 
                            NetDeliveryMethod.ReliableUnordered);

                        Space.Space current_space = Game.GetSpace(mPlayers[i].Sector);
                        foreach (GameObject object_ in current_space.FindObjectByType(typeof(GameObject)))
                        {
                            // The player's own ship is left out, since the client sent it.
                            if (!ObjectTracked(object_) || object_ == tracked)
                                continue;

                            msg_out = NetServer.CreateMessage();
                            msg_out.Write("ADD_OBJECT");
                            msg_out.Write(mPlayers[i].Sector);
                            msg_out.Write(GetTrackedObject(object_).Value);
                            object_.GetCreationNetworkStream(msg_out);
                            NetServer.SendMessage(msg_out, mPlayers[i].Connection,
                            NetDeliveryMethod.ReliableUnordered);
                        }

                    }

                    // Only the first record with this connection is handled.
                    break;
                }
            }
        }

        /// <summary>
        /// A player who leaves is dropped with the copy of its ship.
        /// </summary>
        private void TranslateStatusChanged(NetIncomingMessage msg)
        {
            PlayerInfo? info = FindPlayer(msg.SenderConnection);
            // The status byte is read only for a known player; status messages from connections
            // without a record do nothing.
            if (info != null && (NetConnectionStatus)msg.ReadByte() == NetConnectionStatus.Disconnected)
            {
                GameObject ship = GetTrackedObject(info.Value.ShipIdentifier);
                if (ship != null)
                    Game.GetSpace(info.Value.Sector).RemoveGameObject(ship);
                // Remove matches on the struct's field values, so the copy from FindPlayer finds
                // the stored record.
                mPlayers.Remove(info.Value);
            }
        }

        private void PlayerUpdate(NetIncomingMessage msg)
        {
            // The sender's ship reads its update from the rest of the message; nothing happens if
            // the player is unknown or has no tracked ship.
            PlayerInfo? info = FindPlayer(msg.SenderConnection);
            if (info != null)
            {
                GameObject tracking = GetTrackedObject(info.Value.ShipIdentifier);
                if (tracking != null)
                    tracking.TakeUpdateNetworkStream(msg);
            }
        }

        private void PopulationRequest(NetIncomingMessage msg)
        {
            // All four fields are read before the type is checked: type name, sector, amount and
            // level. Amount is truncated for the integer counts, so 2.9 asteroids give 2; only
            // beacons take it as a float, and level reaches only fighters. An unknown type throws
            // NotSupportedException.
            string type = msg.ReadString();
            Space.Space space = Game.GetSpace(msg.ReadString());
            float ammount = msg.ReadFloat();
            int level = msg.ReadInt32();
            switch (type)
            {
                case "Asteroid":
                    space.AddAsteroids((int)ammount, false);
                    return;
                case "Salvage":
                    space.AddDebris((int)ammount, false);
                    return;
                case "SpaceShip":
                    space.AddFighters((int)ammount, level, false);
                    return;
                case "Beacon":
                    space.AddBeacons(ammount, false);
                    return;
            }
            throw new NotSupportedException();
        }

        public IEnumerable<PlayerInfo> ForEachPlayer()
        {
            // Copies the list under a lock and yields from the copy, so callers may add or remove
            // players while iterating. As an iterator, it takes the copy when enumeration starts,
            // not when the method is called.
            var players = new PlayerInfo[0];
            bool locked = false;
            try
            {
                Monitor.Enter(mPlayers, ref locked);
                players = this.mPlayers.ToArray();
            }
            finally
            {
                if (locked)
                    Monitor.Exit(mPlayers);
            }
            foreach (var player in players)
                yield return player;
        }

        public IEnumerable<PlayerInfo> ForEachPlayer(string sector)
        {
            // Exact, case-sensitive match on the sector name.
            foreach (var player in ForEachPlayer())
                if (player.Sector == sector)
                    yield return player;
        }

        public PlayerInfo? FindPlayer(NetConnection connection)
        {
            // Returns a copy of the first matching record, or null when none matches.
            foreach (PlayerInfo info in mPlayers)
            {
                if (info.Connection == connection)
                    return info;
            }

            return null;
        }

        /// <summary>
        /// Sends to the players in the sector but the one whose ship the object is or fired it.
        /// </summary>
        private void SendMessages(NetOutgoingMessage msg, string sector, GameObject obj)
        {
            Shot shot = obj as Shot;
            LaserShot laser = obj as LaserShot;
            // The owner is the shooter for Shot and LaserShot and the object itself otherwise; a
            // shot with no owner leaves ship null, and then every player in the sector gets the
            // message.
            GameObject ship = shot != null ? shot.ShipOwner : laser != null ? laser.Owner : obj;
            List<NetConnection> connections = new List<NetConnection>();
            foreach (PlayerInfo info in ForEachPlayer(sector))
                if (ship == null || GetTrackedObject(info.ShipIdentifier) != ship)
                    connections.Add(info.Connection);
            NetServer.SendMessage(msg, connections, NetDeliveryMethod.ReliableUnordered, 0);
        }

        private void SendMessages(NetOutgoingMessage[] messages, string sector)
        {
            // Each message goes to every player in the sector, with no owner left out.
            List<NetConnection> connections = new List<NetConnection>();
            foreach (PlayerInfo info in ForEachPlayer(sector))
            {
                connections.Add(info.Connection);
            }

            foreach (NetOutgoingMessage message in messages)
                NetServer.SendMessage(message, connections,
                    NetDeliveryMethod.ReliableUnordered, 0);
        }

    }
}
