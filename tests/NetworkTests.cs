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
        private class Peer : INetworkListner
        {
            public List<string> events = new List<string>();
            public List<KeyValuePair<short, NetworkReader>> data = new List<KeyValuePair<short, NetworkReader>>();
            public int remote = -1;

            public void OnClientConnect(bool isLocal, int connectionId) { events.Add("connect " + isLocal); if (!isLocal) remote = connectionId; }
            public void OnClientDisconnect(bool isLocal, int connectionId) { events.Add("disconnect " + isLocal); }
            public void OnData(short type, NetworkReader reader) { data.Add(new KeyValuePair<short, NetworkReader>(type, reader)); }
        }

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
            Environment.SetEnvironmentVariable(NetworkTransport.DiscoveryAddressesSetting, "127.0.0.2,127.0.0.3");
            UNetNetwork finder = Endpoint("127.0.0.2", new Peer());
            Assert.True(finder.CreateHost("MATCH FINDER", 0, 2));
            UNetLocalDiscovery broadcaster = finder.gameObject.AddComponent<UNetLocalDiscovery>();
            Environment.SetEnvironmentVariable(NetworkTransport.LoopbackAddressSetting, "127.0.0.3");
            UNetLocalDiscovery listener = new GameObject("Listener").AddComponent<UNetLocalDiscovery>();
            string found = null;
            try
            {
                Assert.True(broadcaster.StartBroadCast(29001, finder.socketId, "idA\tPlayer A\t7"));
                Assert.True(listener.StartListen(29001, (host, port, data) => found = host + ":" + port + "\t" + data));
                Assert.True(RunUntil(() => found != null));
            }
            finally
            {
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
            Peer finderSide = new Peer();
            UNetNetwork finder = Endpoint("127.0.0.4", finderSide);
            Assert.True(finder.CreateHost("MATCH FINDER", 0, 2));
            Environment.SetEnvironmentVariable(NetworkTransport.LoopbackAddressSetting, "127.0.0.5");
            new GameObject("Client").AddComponent<UNetLocalMatchClient>();
            UNetLocalMatchClient.JoinResponseMessage response = null;

            Assert.True(UNetLocalMatchClient.Connect("idB", "Player B", 9, "127.0.0.4", 29010, true, r => response = r));
            Assert.True(RunUntil(() => finderSide.data.Count > 0));
            UNetLocalMatchClient.JoinRequestMessage request = new UNetLocalMatchClient.JoinRequestMessage();
            request.Deserialize(finderSide.data[0].Value);
            Assert.Equal((short)NetworkingMessageTypes.RequestJoin, finderSide.data[0].Key);
            Assert.Equal(("idB", 9, true), (request.identifier, request.teamId, request.isManualConnect));

            finder.Send(new UNetLocalMatchClient.JoinResponseMessage() { acceptRequest = accept, identifier = "idA", displayName = "Player A", teamId = 7 },
                        DeliveryIntent.RELIABLE, finderSide.remote);
            Assert.True(RunUntil(() => response != null));
            Assert.Equal((accept, accept ? "idA" : null, accept ? "Player A" : null, accept ? 7 : 0),
                         (response.acceptRequest, response.identifier, response.displayName, response.teamId));
        }

        [Fact]
        public void TheMatchClientConnectsExchangesMessagesAndHearsTheOtherSideLeave()
        {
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
                Environment.SetEnvironmentVariable(NetworkTransport.LoopbackAddressSetting, "127.0.0.6");
                MPClient.GetClient().CreateServer(29000);
                Peer other = new Peer();
                UNetNetwork otherNetwork = Endpoint("127.0.0.7", other);
                Assert.True(otherNetwork.Connect("127.0.0.6", 29000, string.Empty));
                Assert.True(RunUntil(() => events.Count == 2 && other.remote != -1));
                Assert.Equal(new[] { "connect True", "connect False" }, events);

                MPClient.Send(new UNetLocalMatchClient.JoinRequestMessage() { identifier = "idA", teamId = 3 }, DeliveryIntent.UNRELIABLE);
                otherNetwork.Send(new UNetLocalMatchClient.JoinResponseMessage() { acceptRequest = true, identifier = "idB", displayName = "B", teamId = 4 },
                                  DeliveryIntent.RELIABLE, other.remote);
                Assert.True(RunUntil(() => other.data.Count == 1 && received.Count == 1));
                UNetLocalMatchClient.JoinRequestMessage request = new UNetLocalMatchClient.JoinRequestMessage();
                request.Deserialize(other.data[0].Value);
                Assert.Equal(("idA", 3), (request.identifier, request.teamId));
                UNetLocalMatchClient.JoinResponseMessage response = new UNetLocalMatchClient.JoinResponseMessage();
                response.Deserialize(received[0].Value);
                Assert.Equal(("idB", "B", 4), (response.identifier, response.displayName, response.teamId));

                otherNetwork.Disconnect();
                Assert.True(RunUntil(() => events.Count == 3));
                Assert.Equal("disconnect False", events[2]);
                MPClient.GetClient().Disconnect();
                MPClient.GetClient().Release();
            }
            finally
            {
                MPClient.OnClientConnectEvent -= onConnect;
                MPClient.OnClientDisconnectEvent -= onDisconnect;
                MPClient.OnDataEvent -= onData;
            }
        }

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

            FullTeamData team = new FullTeamData() { id = 42, homeKit = "Red", goalkeeperAwayKitShorts = "Grey", selectedFormation = EFormationType.T451, Players = new List<PlayerData>() };
            MPUser user = new MPUser("Anna", "Reds", team, true) { isHomeTeam = true };
            MPUser remoteUser = new MPUser("?", "?", new FullTeamData() { Players = new List<PlayerData>() }, false);
            MPGame.LatencyCheck latency = new MPGame.LatencyCheck();
            INetworkMessage ready = (INetworkMessage)Activator.CreateInstance(typeof(MPGame).GetNestedType("MatchReadyMessage", System.Reflection.BindingFlags.NonPublic), true);
            Member(ready, "gameTime", 63.5f);
            MPSubstitution substitution = new MPSubstitution(false);
            Member(substitution, "isRequested", true);
            bool requested = false;
            MPSubstitution.OnRemoteSubsRequested = () => requested = true;
            new GameObject("Session").AddComponent<GameSession>();
            MPGameManager manager = new GameObject("Manager").AddComponent<MPGameManager>();
            ((List<MPGameManager.ESubPacketType>)Member(manager, "packagesToSend")).AddRange(new[] { MPGameManager.ESubPacketType.GamePeriod, MPGameManager.ESubPacketType.GameTime });
            MPDeviceState device = new GameObject("Device").AddComponent<MPDeviceState>();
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
            GameSession.Period = EGamePeriod.SecondOvertime;
            GameSession.GameTimeMinutes = 77;
            foreach (var row in table)
            {
                host.Send(row.sent, DeliveryIntent.RELIABLE, hostSide.remote);
            }
            GameSession.Period = EGamePeriod.First;
            GameSession.GameTimeMinutes = 0;
            Assert.True(RunUntil(() => clientSide.data.Count == table.Count));
            for (int i = 0; i < table.Count; i++)
            {
                Assert.Equal(table[i].sent.type, clientSide.data[i].Key);
                Assert.True(table[i].reader.Deserialize(clientSide.data[i].Value));
                Assert.Equal(table[i].expected, (table[i].read != null) ? table[i].read() : Member(table[i].reader, "gameTime"));
            }
            MPSubstitution.OnRemoteSubsRequested = null;
            Pause.ResumeGame();
            GameSession.Release();
        }
    }
}
