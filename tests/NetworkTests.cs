/*
 * Exercises the game's networking in one process by creating two or more endpoints, each bound to
 * its own loopback address through an environment variable that must be set before the endpoint's
 * component is created. The cases grow in scope: a discovery broadcast, a join request and its
 * answer, the match client's connect, message and disconnect path, a byte round trip of every game
 * message, and finally a full hosted match driven by messages from a second endpoint that plays
 * the guest. Peer records what an endpoint hears, RunUntil pumps the engine until a condition
 * holds, and Member reaches private state by reflection. Static event handlers are always removed
 * in finally blocks so later tests don't see them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests
{
    /// <summary>Two endpoints in this process, each on its own loopback address.</summary>
    public class NetworkTests : EngineTest
    {
        /// <summary>
        /// Records one endpoint's callbacks so a test can poll them; every list only grows.
        /// </summary>
        private class Peer : INetworkListner
        {
            /// <summary>
            /// Entries read "connect True/False" or "disconnect True/False", with the flag being
            /// whether the event was local.
            /// </summary>
            public List<string> events = new List<string>();
            /// <summary>
            /// Each entry keeps the raw reader, so a test can deserialize it later into whatever
            /// message type it expects.
            /// </summary>
            public List<KeyValuePair<short, NetworkReader>> data = new List<KeyValuePair<short, NetworkReader>>();
            /// <summary>
            /// Holds -1 until a remote connection arrives; tests wait for it to change before
            /// sending to that connection.
            /// </summary>
            public int remote = -1;

            /// <summary>
            /// The local connect event (this endpoint's own host or connection) is logged but
            /// doesn't overwrite remote.
            /// </summary>
            public void OnClientConnect(bool isLocal, int connectionId) { events.Add("connect " + isLocal); if (!isLocal) remote = connectionId; }
            public void OnClientDisconnect(bool isLocal, int connectionId) { events.Add("disconnect " + isLocal); }
            public void OnData(short type, NetworkReader reader) { data.Add(new KeyValuePair<short, NetworkReader>(type, reader)); }
        }

        /// <summary>
        /// The address must be in the environment before AddComponent and Initialize run, since
        /// Endpoint only sets it and never passes it on; a later endpoint changes the variable
        /// again, so call order decides each endpoint's address.
        /// </summary>
        private static UNetNetwork Endpoint(string address, Peer peer)
        {
            Environment.SetEnvironmentVariable(NetworkTransport.LoopbackAddressSetting, address);
            UNetNetwork network = new GameObject("Network " + address).AddComponent<UNetNetwork>();
            network.Initialize(peer);
            return network;
        }

        [Fact]
        public void AMatchFindersBroadcastReachesTheListenerOnTheOtherAddress()
        {
            // Both addresses used by this test are listed as discovery targets, so a broadcast
            // from one reaches the listener on the other.
            Environment.SetEnvironmentVariable(NetworkTransport.DiscoveryAddressesSetting, "127.0.0.2,127.0.0.3");
            // The finder is hosted on port 0 and only provides the socket the broadcaster sends
            // through.
            UNetNetwork finder = Endpoint("127.0.0.2", new Peer());
            Assert.True(finder.CreateHost("MATCH FINDER", 0, 2));
            UNetLocalDiscovery broadcaster = finder.gameObject.AddComponent<UNetLocalDiscovery>();
            // Switched before the listener is created, so the listener binds to the second address
            // and not the finder's.
            Environment.SetEnvironmentVariable(NetworkTransport.LoopbackAddressSetting, "127.0.0.3");
            UNetLocalDiscovery listener = new GameObject("Listener").AddComponent<UNetLocalDiscovery>();
            string found = null;
            try
            {
                // The payload is tab-separated; with "idA\tPlayer A\t7" the callback's data splits
                // into "idA", "Player A" and "7".
                Assert.True(broadcaster.StartBroadCast(29001, finder.socketId, "idA\tPlayer A\t7"));
                // The callback prepends "host:port" and a tab, so after the split items[0] is the
                // sender's endpoint and items[1..3] are the payload.
                Assert.True(listener.StartListen(29001, (host, port, data) => found = host + ":" + port + "\t" + data));
                Assert.True(RunUntil(() => found != null));
            }
            finally
            {
                // Both are stopped even when an assertion fails, so port 29001 is free for any
                // later test.
                broadcaster.Stop();
                listener.Stop();
            }
            // The finder splits the text at tabs and reads the team id with Convert.ToInt32.
            string[] items = found.Split('\t');
            Assert.Equal(new[] { "127.0.0.2:29010", "idA", "Player A" }, new[] { items[0], items[1], items[2] });
            Assert.Equal(7, Convert.ToInt32(items[3]));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AJoinRequestGetsItsAnswer(bool accept)
        {
            // Keeps a handle on the finder's Peer, because the request is read from its data and
            // the answer goes to its remote id.
            Peer finderSide = new Peer();
            UNetNetwork finder = Endpoint("127.0.0.4", finderSide);
            Assert.True(finder.CreateHost("MATCH FINDER", 0, 2));
            Environment.SetEnvironmentVariable(NetworkTransport.LoopbackAddressSetting, "127.0.0.5");
            // The client component must exist before the static Connect call below.
            new GameObject("Client").AddComponent<UNetLocalMatchClient>();
            UNetLocalMatchClient.JoinResponseMessage response = null;

            // The response callback is the only way the test learns the finder's answer; response
            // stays null until then.
            Assert.True(UNetLocalMatchClient.Connect("idB", "Player B", 9, "127.0.0.4", 29010, true, r => response = r));
            // The first data entry is expected to be the join request, since no other traffic
            // reaches the finder.
            Assert.True(RunUntil(() => finderSide.data.Count > 0));
            UNetLocalMatchClient.JoinRequestMessage request = new UNetLocalMatchClient.JoinRequestMessage();
            request.Deserialize(finderSide.data[0].Value);
            Assert.Equal((short)NetworkingMessageTypes.RequestJoin, finderSide.data[0].Key);
            // Only the fields the client was given are checked: identifier "idB", team 9 and the
            // manual-connect flag.
            Assert.Equal(("idB", 9, true), (request.identifier, request.teamId, request.isManualConnect));

            // Sent reliably to finderSide.remote, the connection id captured when the client
            // connected.
            finder.Send(new UNetLocalMatchClient.JoinResponseMessage() { acceptRequest = accept, identifier = "idA", displayName = "Player A", teamId = 7 },
                        DeliveryIntent.RELIABLE, finderSide.remote);
            Assert.True(RunUntil(() => response != null));
            // A rejected answer is expected to come back with its other fields at their defaults
            // (null, null, 0) even though the finder filled them in.
            Assert.Equal((accept, accept ? "idA" : null, accept ? "Player A" : null, accept ? 7 : 0),
                         (response.acceptRequest, response.identifier, response.displayName, response.teamId));
        }

        [Fact]
        public void TheMatchClientConnectsExchangesMessagesAndHearsTheOtherSideLeave()
        {
            // These lists stand in for a Peer, because MPClient reports through static events
            // rather than a listener object.
            List<string> events = new List<string>();
            List<KeyValuePair<short, NetworkReader>> received = new List<KeyValuePair<short, NetworkReader>>();
            Action<bool, int> onConnect = (isLocal, id) => events.Add("connect " + isLocal);
            Action<bool, int> onDisconnect = (isLocal, id) => events.Add("disconnect " + isLocal);
            Action<short, NetworkReader> onData = (type, reader) => received.Add(new KeyValuePair<short, NetworkReader>(type, reader));
            MPClient.OnClientConnectEvent += onConnect;
            MPClient.OnClientDisconnectEvent += onDisconnect;
            MPClient.OnDataEvent += onData;
            try
            {
                // Set before CreateServer so the match client's server listens on 127.0.0.6.
                Environment.SetEnvironmentVariable(NetworkTransport.LoopbackAddressSetting, "127.0.0.6");
                MPClient.GetClient().CreateServer(29000);
                Peer other = new Peer();
                UNetNetwork otherNetwork = Endpoint("127.0.0.7", other);
                Assert.True(otherNetwork.Connect("127.0.0.6", 29000, string.Empty));
                // Two events are expected: the server's own local connect, then the remote connect
                // from the other endpoint.
                Assert.True(RunUntil(() => events.Count == 2 && other.remote != -1));
                Assert.Equal(new[] { "connect True", "connect False" }, events);

                // MPClient.Send takes no connection id; the single connected peer receives it,
                // here unreliably yet still expected to arrive on loopback.
                MPClient.Send(new UNetLocalMatchClient.JoinRequestMessage() { identifier = "idA", teamId = 3 }, DeliveryIntent.UNRELIABLE);
                // Sent in the other direction at the same time, so each side's receive path is
                // checked once.
                otherNetwork.Send(new UNetLocalMatchClient.JoinResponseMessage() { acceptRequest = true, identifier = "idB", displayName = "B", teamId = 4 },
                                  DeliveryIntent.RELIABLE, other.remote);
                // Waits for exactly one message on each side; a second one would make the counts
                // miss and the wait fail.
                Assert.True(RunUntil(() => other.data.Count == 1 && received.Count == 1));
                UNetLocalMatchClient.JoinRequestMessage request = new UNetLocalMatchClient.JoinRequestMessage();
                request.Deserialize(other.data[0].Value);
                Assert.Equal(("idA", 3), (request.identifier, request.teamId));
                UNetLocalMatchClient.JoinResponseMessage response = new UNetLocalMatchClient.JoinResponseMessage();
                response.Deserialize(received[0].Value);
                Assert.Equal(("idB", "B", 4), (response.identifier, response.displayName, response.teamId));

                // Only the remote side leaves here, so the event expected next is a non-local
                // disconnect.
                otherNetwork.Disconnect();
                Assert.True(RunUntil(() => events.Count == 3));
                Assert.Equal("disconnect False", events[2]);
                // Shuts the match client down after the checks so a later test can create its
                // server again on port 29000.
                MPClient.GetClient().Disconnect();
                MPClient.GetClient().Release();
            }
            finally
            {
                // Unsubscribing in finally keeps these lambdas from collecting events in later
                // tests even after a failed assertion.
                MPClient.OnClientConnectEvent -= onConnect;
                MPClient.OnClientDisconnectEvent -= onDisconnect;
                MPClient.OnDataEvent -= onData;
            }
        }

        /// <summary>
        /// Reads, and optionally first writes, an instance member that may be private. A property
        /// of that name wins over a field; if neither exists the field lookup is null and the call
        /// throws. A null value means read only, so this can't set a member to null.
        /// </summary>
        private static object Member(object target, string name, object value = null)
        {
            System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            System.Reflection.PropertyInfo property = target.GetType().GetProperty(name, flags);
            System.Reflection.FieldInfo field = target.GetType().GetField(name, flags);
            if (value != null)
            {
                if (property != null) property.SetValue(target, value); else field.SetValue(target, value);
            }
            return (property != null) ? property.GetValue(target) : field.GetValue(target);
        }

        [Fact]
        public void EachGameMessageArrivesWithTheValuesSent()
        {
            Peer hostSide = new Peer(), clientSide = new Peer();
            UNetNetwork host = Endpoint("127.0.0.8", hostSide);
            Assert.True(host.CreateHost("MATCH", 29020, 2));
            Assert.True(Endpoint("127.0.0.9", clientSide).Connect("127.0.0.8", 29020, string.Empty));
            Assert.True(RunUntil(() => hostSide.remote != -1));

            // The team's fields are given non-default values so each one is visibly carried by the
            // user message.
            FullTeamData team = new FullTeamData() { id = 42, homeKit = "Red", goalkeeperAwayKitShorts = "Grey", selectedFormation = EFormationType.T451, Players = new List<PlayerData>() };
            MPUser user = new MPUser("Anna", "Reds", team, true) { isHomeTeam = true };
            // The receiving user starts with placeholder names and an empty squad; only
            // deserialization can fill it with the sent values.
            MPUser remoteUser = new MPUser("?", "?", new FullTeamData() { Players = new List<PlayerData>() }, false);
            MPGame.LatencyCheck latency = new MPGame.LatencyCheck();
            // MatchReadyMessage is a non-public nested type of MPGame, so it is found by name and
            // built with the nonPublic flag of Activator.
            INetworkMessage ready = (INetworkMessage)Activator.CreateInstance(typeof(MPGame).GetNestedType("MatchReadyMessage", System.Reflection.BindingFlags.NonPublic), true);
            Member(ready, "gameTime", 63.5f);
            MPSubstitution substitution = new MPSubstitution(false);
            // isRequested is set privately so the substitution message carries a request; the
            // static callback below flips requested when one is read.
            Member(substitution, "isRequested", true);
            bool requested = false;
            // The static callback is reset to null at the end so later code doesn't write into
            // this closure.
            MPSubstitution.OnRemoteSubsRequested = () => requested = true;
            new GameObject("Session").AddComponent<GameSession>();
            MPGameManager manager = new GameObject("Manager").AddComponent<MPGameManager>();
            ((List<MPGameManager.ESubPacketType>)Member(manager, "packagesToSend")).AddRange(new[] { MPGameManager.ESubPacketType.GamePeriod, MPGameManager.ESubPacketType.GameTime });
            MPDeviceState device = new GameObject("Device").AddComponent<MPDeviceState>();
            // Puts the device in one of its private pause states, chosen by underlying value, so
            // the message is expected to pause the game when read.
            Member(device, "state", Enum.ToObject(typeof(MPDeviceState).GetNestedType("EPauseState", System.Reflection.BindingFlags.NonPublic), 2));

            // Sent message, the object that reads it, and what that reader holds afterwards.
            var table = new List<(INetworkMessage sent, INetworkMessage reader, Func<object> read, object expected)>
            {
                (user, remoteUser, () => (remoteUser.name, remoteUser.isHomeTeam, remoteUser.teamInfo.name, remoteUser.teamInfo.teamData.homeKit,
                    remoteUser.teamInfo.teamData.goalkeeperAwayKitShorts, remoteUser.teamInfo.teamData.selectedFormation), ("Anna", true, "Reds", "Red", "Grey", EFormationType.T451)),
                (latency, latency, () => latency.hasSentCheck, false),
                (ready, (INetworkMessage)Activator.CreateInstance(ready.GetType(), true), null, 63.5f),
                (substitution, new MPSubstitution(false), () => requested, true),
                (manager, manager, () => (GameSession.Period, GameSession.GameTimeMinutes), (EGamePeriod.SecondOvertime, 77)),
                (device, device, () => Pause.IsGamePaused(), true),
            };
            // The manager row writes these session values when sent, so they are set just before
            // sending.
            GameSession.Period = EGamePeriod.SecondOvertime;
            GameSession.GameTimeMinutes = 77;
            foreach (var row in table)
            {
                host.Send(row.sent, DeliveryIntent.RELIABLE, hostSide.remote);
            }
            // Reset right after sending, so (SecondOvertime, 77) can only come back through the
            // received bytes.
            GameSession.Period = EGamePeriod.First;
            GameSession.GameTimeMinutes = 0;
            // Pairs each received packet with a table row by position, so it relies on reliable
            // delivery keeping the sending order.
            Assert.True(RunUntil(() => clientSide.data.Count == table.Count));
            for (int i = 0; i < table.Count; i++)
            {
                // The type on the wire must equal the sent object's type before its bytes are
                // handed to the reader.
                Assert.Equal(table[i].sent.type, clientSide.data[i].Key);
                Assert.True(table[i].reader.Deserialize(clientSide.data[i].Value));
                // Rows with no read function are checked through the reader's private gameTime, so
                // the ready row expects 63.5.
                Assert.Equal(table[i].expected, (table[i].read != null) ? table[i].read() : Member(table[i].reader, "gameTime"));
            }
            // Clears the static substitution and pause state and releases the session, so later
            // tests start without them.
            MPSubstitution.OnRemoteSubsRequested = null;
            MPSubstitution.RemoteSubsActive = false;
            Pause.ResumeGame();
            GameSession.Release();
        }

        /// <summary>What a guest's MPBall writes while in control: its control flag, then the ball as MPBall writes it.</summary>
        private class GuestBall : INetworkMessage
        {
            /// <summary>
            /// Used only for sending, so reading reports failure; its type is the ball's, so the
            /// host handles it as a ball message.
            /// </summary>
            public MPBall ball;
            public short type { get { return ball.type; } set { } }
            /// <summary>
            /// Writes the leading control flag as true, then the ball exactly as MPBall would write
            /// it.
            /// </summary>
            public bool Serialize(NetworkWriter writer) { writer.Write(true); return ball.Serialize(writer); }
            public bool Deserialize(NetworkReader reader) { return false; }
        }

        /// <summary>Bytes as they came, sent again.</summary>
        private class Echo : INetworkMessage
        {
            public short type { get; set; }
            public List<byte> bytes = new List<byte>();
            /// <summary>
            /// The method group resolves to the byte overload of Write, so the sent payload equals
            /// the received bytes one for one.
            /// </summary>
            public bool Serialize(NetworkWriter writer) { bytes.ForEach(writer.Write); return true; }
            /// <summary>
            /// Copies every byte that is left after the type, so a packet can be inspected and then
            /// sent again unchanged.
            /// </summary>
            public bool Deserialize(NetworkReader reader) { while (reader.Position < reader.Length) bytes.Add(reader.ReadByte()); return true; }
        }

        /// <summary>
        /// An MP match in this process as the host (MPGame from the join to the kick-off, the game scene with MPTeam,
        /// MPGoalKeeper, MPBall and MPBallInfo on its objects); the endpoint on the other address plays a guest with the
        /// same squad. The host's own team, keeper, ball and shot messages, sent from the guest's endpoint, reach the
        /// host's copies of the guest's side through MPGame and carry the values sent; so does a tackle report.
        /// </summary>
        [Fact]
        public void MatchStateMessagesArriveWithTheValuesSent()
        {
            // Tracked through OnStateChange so the test can wait for each state MPGame enters.
            MPGame.EState state = MPGame.EState.Idle;
            // Saved and restored in finally because the test switches the static mode to
            // multiplayer.
            GameMode.EMode mode = GameMode.mode;
            int localId = -1, remoteId = -1;
            List<short> arrived = new List<short>();
            // The local id comes from the host's own connect, the remote id from the guest's;
            // MPGame.Create needs both.
            Action<bool, int> onConnect = (isLocal, id) => { if (isLocal) localId = id; else remoteId = id; };
            Action<MPGame.EState> onState = s => state = s;
            Action<short, NetworkReader> onData = (type, reader) => arrived.Add(type);
            MPClient.OnClientConnectEvent += onConnect;
            MPGame.OnStateChange += onState;
            MPClient.OnDataEvent += onData;
            try
            {
                Host.Program.Start();
                // The main menu being active shows the program finished starting; the wait uses a
                // longer limit than the default.
                Assert.True(RunUntil(() => Host.Commands.Find("MainMenu") != null && Host.Commands.Find("MainMenu").activeSelf, 300));
                TutorialGameManager.Instance.CloseTutorial();
                GameMode.mode = GameMode.EMode.Multiplayer;
                FullTeamData squad = DatabaseManager.Instance.GetTeam("France").GetFullTeamData();
                Environment.SetEnvironmentVariable(NetworkTransport.LoopbackAddressSetting, "127.0.0.12");
                MPClient.GetClient().CreateServer(29000);
                Peer guestSide = new Peer();
                UNetNetwork guest = Endpoint("127.0.0.13", guestSide);
                // Keeps the guest endpoint alive when the game scene loads below, which would
                // otherwise destroy it.
                UnityEngine.Object.DontDestroyOnLoad(guest.gameObject);
                Assert.True(guest.Connect("127.0.0.12", 29000, string.Empty));
                Assert.True(RunUntil(() => remoteId != -1 && guestSide.remote != -1));

                // UIMultiplayerMenu.OnClientConnect, then the guest's user, its ready and match ready (UISquadMenu).
                squad.Initialize();
                // Creates the host's game state with the same squad the guest will claim, so both
                // sides field matching players.
                MPGame.Create(string.Empty, squad, localId, remoteId);
                MPGame.SetGameTime(3f);
                MPUser guestUser = new MPUser("Guest", squad.name, squad, false);
                guest.Send(guestUser, DeliveryIntent.RELIABLE, guestSide.remote);
                // The first user message from the guest moves MPGame to waiting for the start.
                Assert.True(RunUntil(() => state == MPGame.EState.WaitingForStart));
                MPGame.LocalUserIsReady();
                guest.Send(guestUser, DeliveryIntent.RELIABLE, guestSide.remote);
                Assert.True(RunUntil(() => MPGame.IsBothUsersReady()));
                // The session is released and the team and formation caches are cleared before the
                // game scene loads; the match starts in the load callback.
                GameSession.Release();
                TeamManager.Instance.PrepareForGame();
                TeamFormationData.ClearCache();
                // StartMatch runs only once the scene has loaded, so the wait below allows up to
                // 1000 for Running.
                LoadingScene.LoadLevel(Scenes.GameSceneName, string.Empty, null, () => MPGame.StartMatch());
                INetworkMessage ready = (INetworkMessage)Activator.CreateInstance(typeof(MPGame).GetNestedType("MatchReadyMessage", System.Reflection.BindingFlags.NonPublic), true);
                guest.Send(ready, DeliveryIntent.RELIABLE, guestSide.remote);
                Assert.True(RunUntil(() => state == MPGame.EState.Running, 1000));

                // The host holds the kick-off until the guest is ready (MPGameManager's SequenceReady of section 0).
                MPGame game = MPClient.GetClient().GetComponent<MPGame>();
                // gameManager is private on MPGame, so the test takes the same manager instance
                // the host uses.
                MPGameManager manager = (MPGameManager)Member(game, "gameManager");
                Assert.True(RunUntil(() => GameSession.IsRunningSequence(ESequenceType.KickOff), 3000));
                List<MPGameManager.ESubPacketType> packets = (List<MPGameManager.ESubPacketType>)Member(manager, "packagesToSend");
                // Queued on the host's own manager and sent from the guest endpoint, so the host
                // reads its own serialized sequence-ready as the guest's.
                packets.Add(MPGameManager.ESubPacketType.SequenceReady);
                guest.Send(manager, DeliveryIntent.RELIABLE, guestSide.remote);
                // The guest's team kicks off; the guest ends the sequence (MPGameManager's SequenceEnd).
                Assert.True(RunUntil(() => Member(GameSession.SequenceOverseer.ActiveSequence, "m_state").ToString() == "WaitForPlayer", 3000));
                // Names the sequence that the SequenceEnd sub-packet reports as finished.
                Member(manager, "deactivatedSequence", ESequenceType.KickOff);
                packets.Add(MPGameManager.ESubPacketType.SequenceEnd);
                guest.Send(manager, DeliveryIntent.RELIABLE, guestSide.remote);
                Assert.True(RunUntil(() => !GameSession.IsRunningAnySequence, 3000));

                // Play stands still while the messages cross (a silent pause), once the players' states are set for
                // open play; the host's ball has been its own for more than the half second in which it refuses the guest's.
                EngineLoop.RunFrames(10);
                // The pause is started only after the first frames have set the players up for
                // open play; more frames then pass.
                Pause.PauseGame(false, true);
                EngineLoop.RunFrames(40);
                Team local = TeamManager.Instance.PlayerControlledTeam, remote = TeamManager.Instance.OpponentControlledTeam;
                MPTeam sentTeam = local.GetComponent<MPTeam>();
                Player carrier = local.FieldPlayers[3], keeper = local.GoalKeeper;
                // Set before the state is recorded and cleared after sending, so a true IsSliding
                // on the host's copy can only come from the message.
                carrier.SetSliding(true);
                Ball ball = Ball.Instance;
                ball.AssignPlayerInPossession(carrier);
                ball.Height = 0.4f;
                // The z component is expected back as ZVelocity and the x and y components as the
                // ball's velocity.
                ball.SetVelocity3D(new Vector3(4f, -2f, 3f));
                local.SetReceiver(local.FieldPlayers[1]);
                local.BestPositionedPlayer = local.FieldPlayers[2];
                List<object> sent = new List<object>();
                foreach (Player player in local.AllFieldPlayers)
                {
                    PlayerMovement physics = player.Physics;
                    // The expected position is the current one advanced by 0.05 of the velocity; a
                    // dribbling player's run destination replaces the desired position.
                    sent.Add((player.Info.realId, physics.Position + physics.Velocity * 0.05f, physics.Velocity,
                              player.IsDribbling ? physics.RunDestination : physics.CurrentDesiredPosition, player.FacingDirectionReal, player.IsSliding));
                }
                // Cast to int? so the tuple's types match the read side, where ?. yields nullable
                // ids; without the casts Assert.Equal would compare different tuple types.
                sent.Add((local.OffsideLine, (int?)local.Receiver.Info.realId, (int?)local.BestPositionedPlayer.Info.realId));
                sent.Add((keeper.Physics.Position, keeper.Physics.Direction, keeper.Physics.CurrentPlayerHeight, keeper.PlayerUI.LastAnimation));
                // The expected owner is the remote team, because the guest's carrier with this
                // realId is the host's copy on the other side.
                sent.Add((ball.IsGraphicsVisible(), ball.Position, ball.Height, (Vector2)ball.Velocity, ball.ZVelocity, carrier.Info.realId, remote));

                // Each side's state as it stands right after MPGame has handed a message on.
                List<object> read = new List<object>();
                // Builds the read tuples in the same order and shape as sent, so the two lists
                // compare element by element.
                Action<short, NetworkReader> onRead = delegate(short type, NetworkReader reader)
                {
                    Player otherKeeper = remote.GoalKeeper;
                    UIPlayer.EAnimation animation = UIPlayer.EAnimation.IdleNorth;
                    if (type == sentTeam.type)
                    {
                        foreach (Player sender in local.AllFieldPlayers)
                        {
                            // allPlayers is private and keyed by realId, which lets each sender be
                            // matched to its copy on the other team.
                            MPPlayer player = ((Dictionary<int, MPPlayer>)Member(remote.GetComponent<MPTeam>(), "allPlayers"))[sender.Info.realId];
                            read.Add((player.id, player.lastPosition, player.lastVelocity, player.lastDestination, player.lastFacing, player.player.IsSliding));
                        }
                        read.Add((remote.OffsideLine, remote.Receiver?.Info.realId, remote.BestPositionedPlayer?.Info.realId));
                    }
                    else if (type == sentTeam.goalKeeper.type && otherKeeper.PlayerUI.EventAnimationOverride(UIPlayer.EDirection.North, otherKeeper.PlayerUI, out animation))
                        read.Add((otherKeeper.Physics.Position, otherKeeper.Physics.Direction, otherKeeper.Physics.CurrentPlayerHeight, animation));
                    else if (type == ball.GetComponent<MPBall>().type)
                        read.Add((ball.IsGraphicsVisible(), ball.Position, ball.Height, (Vector2)ball.Velocity, ball.ZVelocity, ball.PlayerInPossession.Info.realId, ball.PlayerInPossession.Team));
                };
                MPClient.OnDataEvent += onRead;
                // Cleared so the count below counts only the three match-state messages.
                arrived.Clear();
                try
                {
                    guest.Send(sentTeam, DeliveryIntent.RELIABLE, guestSide.remote);
                    guest.Send(sentTeam.goalKeeper, DeliveryIntent.RELIABLE, guestSide.remote);
                    guest.Send(new GuestBall() { ball = ball.GetComponent<MPBall>() }, DeliveryIntent.RELIABLE, guestSide.remote);
                    carrier.SetSliding(false);
                    // Moved only after sending, so the ball position read back shows the received
                    // value.
                    ball.SetPosition(Vector2.zero);
                    Assert.True(RunUntil(() => arrived.Count == 3));
                }
                finally
                {
                    MPClient.OnDataEvent -= onRead;
                }
                // Arrival order must match sending order: team, keeper, then ball.
                Assert.Equal(new short[] { 125, 124, 127 }, arrived);
                Assert.Equal(sent, read);

                // MPBallInfo: the shot's share of the target, as the shooter's side sends it.
                MPBallInfo info = ball.GetComponent<MPBallInfo>();
                // The private message kind is set by enum name, so MPBallInfo writes a shot
                // message.
                Member(info, "message", Enum.Parse(typeof(MPBallInfo).GetNestedType("EMessage", System.Reflection.BindingFlags.NonPublic), "BallShoot"));
                ball.shotPercentageToTarget = 0.75f;
                guest.Send(info, DeliveryIntent.RELIABLE, guestSide.remote);
                // Reset after sending, so reading 0.75 later shows the message carried it.
                ball.shotPercentageToTarget = 0f;
                Assert.True(RunUntil(() => arrived.Count == 4));
                Assert.Equal(0.75f, ball.shotPercentageToTarget);

                // MPTeam's tackle: the host's player stand-tackles the guest's copy of himself (same realId); the guest's
                // report of its own tackle on him (the same bytes) comes within the second in which the host drops it.
                Player tackler = local.FieldPlayers[5];
                // Cleared so the scan below sees only what the host sends after the tackle.
                guestSide.data.Clear();
                Player.EventTackleOccurred(tackler, remote.FindPlayerByRealId(tackler.Info.realId), Vector2.right, 0.5f, false, false);
                Echo report = null;
                int seen = 0;
                // seen persists between polls, so each packet is examined once; the first
                // team-type packet whose first byte is zero is taken as the report.
                Assert.True(RunUntil(delegate
                {
                    for (; report == null && seen < guestSide.data.Count; seen++)
                    {
                        Echo packet = new Echo() { type = guestSide.data[seen].Key };
                        if (packet.Deserialize(guestSide.data[seen].Value) && packet.type == sentTeam.type && packet.bytes[0] == 0)
                            report = packet;
                    }
                    return report != null;
                }));
                // The host's own report, echoed byte for byte, arrives as the guest's report of
                // the same tackle.
                guest.Send(report, DeliveryIntent.RELIABLE, guestSide.remote);
                Assert.True(RunUntil(() => arrived.Count == 5));
                // The report arrives within the host's one-second window, so it doesn't nudge the
                // tackler.
                Assert.False(tackler.IsNudged);
                // A second later the same report nudges him, and the guest's player takes the ball.
                EngineLoop.RunFrames(60);
                // The identical bytes sent after 60 frames are expected to act.
                guest.Send(report, DeliveryIntent.RELIABLE, guestSide.remote);
                Assert.True(RunUntil(() => arrived.Count == 6));
                Assert.True(tackler.IsNudged);
                // The ball's new owner is the guest-side copy with the tackler's realId.
                Assert.Equal(remote.FindPlayerByRealId(tackler.Info.realId), ball.PlayerInPossession);
            }
            finally
            {
                // Resumes play and restores the mode and the static handlers even when a wait or
                // assertion fails.
                Pause.ResumeGame();
                GameMode.mode = mode;
                MPClient.OnClientConnectEvent -= onConnect;
                MPGame.OnStateChange -= onState;
                MPClient.OnDataEvent -= onData;
            }
        }
    }
}
