using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// LAN multiplayer between two Host processes on this machine, each on its own loopback address
    /// and data folder, driven by typed commands from their starts. "wait" runs frames at real time
    /// until a text is on screen and prints "seen ..." or "timeout waiting for ...".
    /// </summary>
    public class MultiplayerTests : EngineTest
    {
        private const string Menu = "Canvas/MenuRoot/Menus/Multiplayer";

        // Addresses of their own, so test runs going on at once elsewhere on this machine do not
        // meet on the same ports.
        private static readonly string s_net = "127." + new Random().Next(20, 250) + "." + new Random().Next(1, 250) + ".";

        private const string ToMultiplayer = "frames 200\ncall Canvas/MenuRoot/Menus/MainMenu UIMainMenu.GotoMultiplayer\n";

        private string[] RunTwoHosts(string addressA, string scriptA, string addressB, string scriptB)
        {
            Task<string> a = Task.Run(() => RunHost(addressA, scriptA, addressA + "," + addressB));
            Task<string> b = Task.Run(() => RunHost(addressB, scriptB, addressA + "," + addressB));
            return new string[] { a.Result, b.Result };
        }

        private string RunHost(string address, string script, string discovery)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add(typeof(Host.Program).Assembly.Location);
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(Path.Combine(m_dataPath, address));
            start.Environment[UnityEngine.Networking.NetworkTransport.LoopbackAddressSetting] = address;
            start.Environment[UnityEngine.Networking.NetworkTransport.DiscoveryAddressesSetting] = discovery;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                process.ErrorDataReceived += delegate { };
                process.BeginErrorReadLine();
                process.StandardInput.Write(script + "quit\n");
                process.StandardInput.Close();
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                // Every wait in the scripts is bounded; a process still running after that is ended.
                if (!process.WaitForExit(240000))
                    process.Kill(true);
                return output.Result;
            }
        }

        /// <summary>
        /// Lobby: each side lists the other with its team and hears a changed team, the first after its own
        /// challenge to an empty address has failed (its match finder starts again); a challenge from
        /// the list reaches it, and it declines; the challenger is told and lists the other side again.
        /// </summary>
        [Fact]
        public void LobbyChallengeFromTheListAndDecline()
        {
            string teams = Menu + "/TeamPick/TeamSelect/Teams/";
            string[] output = RunTwoHosts(
                s_net + "21", ToMultiplayer + "wait 20 Opponents/Row/Team\ncall " + Menu + " UIMultiplayerMenu.ManualRequest\ncall Canvas/URLInput UIURLInput.DoYes\ncall Canvas/Popup UIPopup.DoYes\n" +
                              "call " + teams + "Row(Clone) UITeamSelectRow.Select\nrealtime 3\ncall " + teams + "Row UITeamSelectRow.Select\n" +
                              "wait 30 JoinRequest/Opponent/Team\ncall " + Menu + "/JoinRequest UIMultiplayerJoinRequest.Decline\nrealtime 3\n",
                s_net + "22", ToMultiplayer + "wait 20 Opponents/Row/Team: Austria\nwait 20 Opponents/Row/Team: Argentina\n" +
                              "call " + Menu + "/ListedGames/Opponents/Row UIMultiplayerOpponentRow.Select\nwait 20 Popup/Body: Your request was declined.\nwait 20 Opponents/Row/Team: Argentina\n");

            Assert.False((output[0] + output[1]).Contains("timeout"), output[0] + "\n====\n" + output[1]);
            Assert.Contains("seen JoinRequest/Opponent/Team", output[0]);
            Assert.Contains("seen Popup/Body: Your request was declined.", output[1]);
            Assert.EndsWith("seen Opponents/Row/Team: Argentina", output[1].Trim());
        }

        /// <summary>
        /// A challenge by typed address (ManualRequest, the address popup) is accepted: both sides go
        /// to the squad screen, both are ready, and the same match runs on both on the host's clock
        /// to full time: each human side taps to take its kick-offs; the host puts the ball over the goal
        /// line (a goal kick for its team: the client walks its copy of the host's keeper to the ball and
        /// reports ready, then the keeper kicks; before it the host's substitution screen swaps a player,
        /// and the client, paused meanwhile, shows the same team) and, once the clock waits at 45 minutes for the ball
        /// to go out, into the goal, which ends the half on both sides; the host ends the second half. Both show the same
        /// result, and each writes the match to its multiplayer database.
        /// </summary>
        [Fact]
        public void ManualChallengeAcceptedPlaysTheMatchToFullTimeOnBothSides()
        {
            string ready = "wait 20 Squad/Header: \nrealtime 2\ncall Canvas/MenuRoot/Menus/Squad UISquadMenu.ReadyForMatch\nwait 30 HomeTeam: \n";
            // The kick-off is taken a few seconds after the taker is ready, as a player would: the other side, whose
            // intro (or celebration) may end a little later, must be in its kick-off too.
            string kickOff = "until 60 WaitForPlayer | invoke GameSession.SequenceOverseer.ActiveSequence.m_state\nrealtime 5\ntap 960 540\nuntil 30 sequence none | stats\n";
            string ballTo = "invoke Ball.Instance.ReleaseBall\ninvoke Ball.Instance.SetPosition {0} true\ninvoke MPBall.ForceControl\n";
            string endHalf = "realtime 1\ninvoke GameSession.TriggerEndHalf\n";
            string swap = "invoke UISubstitution.fieldRowSelected.playerData.GetFullName true false\ninvoke UISubstitution.benchedRowSelected.playerData.GetFullName true false\n" +
                          "call IngameMenus/Substitution UISubstitution.Swap\nuntil 30 True | invoke UISubstitution.backButton.activeSelf\ncall IngameMenus/Substitution UISubstitution.Close\n";
            string fullTime = "until 150 GameOver | stats\nrealtime 5\nstats\ncall IngameMenus/Outro UIOutroMenu.Close\nwait 30 Multiplayer/Header: Multiplayer\n";
            // The client's (home) team kicks off; the host's team takes the goal kick, concedes the goal at 45
            // minutes (the clock set to 44 for it) and kicks off the second half.
            string[] output = RunTwoHosts(
                s_net + "23", ToMultiplayer + "wait 20 JoinRequest/Opponent/Team\ncall " + Menu + "/JoinRequest UIMultiplayerJoinRequest.Accept\n" + ready +
                              "until 60 sequence KickOff | stats\nuntil 30 sequence none | stats\npositions\ninvoke SubstitutionManager.RequestSubstitution\n" + string.Format(ballTo, "5,101") +
                              "until 5 sequence Substitution | stats\nrealtime 1\n" + swap + "until 30 sequence GoalKick | stats\nuntil 30 sequence none | stats\npositions\n" +
                              "realtime 3\ninvoke GameSession.set_GameTimeMinutes 44\nuntil 20 True | invoke GameSession.IsWaitingOnBallOut\n" + string.Format(ballTo, "32.5,101") + kickOff + "until 20 minute 46 | stats\n" + endHalf + fullTime,
                s_net + "24", ToMultiplayer + "wait 20 Opponents/Row/Team\ncall " + Menu + " UIMultiplayerMenu.ManualRequest\ntype Canvas/URLInput/URL " + s_net + "23\ncall Canvas/URLInput UIURLInput.DoYes\n" + ready +
                              kickOff + "until 60 sequence GoalKick | stats\nuntil 60 sequence none | stats\npositions\nuntil 60 HalfTime | stats\nuntil 60 sequence none | stats\n" + fullTime);

            Assert.False((output[0] + output[1]).Contains("timeout"), output[0] + "\n====\n" + output[1]);
            Assert.Contains("seen sequence GoalKick", output[0]);
            // The host's substitution: in both sides' team the player it brought on stands once more than before it,
            // the one taken off once less (the host's team, listed second by positions; a name may repeat in a team).
            string beforeSubstitution = output[0].Substring(0, output[0].IndexOf("seen sequence Substitution"));
            string[] names = output[0].Substring(0, output[0].IndexOf("seen True")).Split("ok: ");
            string off = names[names.Length - 2].Split('\n')[0], on = names[names.Length - 1].Split('\n')[0];
            string before = beforeSubstitution.Substring(beforeSubstitution.LastIndexOf(", defends"));
            for (int i = 0; i < 2; i++)
            {
                string team = output[i].Substring(output[i].LastIndexOf(", defends"));
                Assert.Equal(Listed(before, on) + 1, Listed(team, on));
                Assert.Equal(Listed(before, off) - 1, Listed(team, off));
            }
            string result = output[0].Substring(output[0].LastIndexOf("state "));
            result = result.Substring(0, result.IndexOf("\n", result.IndexOf("\n") + 1));
            Assert.StartsWith("state GameOver, period End", result);
            Assert.Contains(" 1 - 0 ", result);
            Assert.Contains(result, output[1]);
            for (int i = 0; i < 2; i++)
            {
                Assert.EndsWith("seen Multiplayer/Header: Multiplayer", output[i].Trim());
                using (SqliteConnection db = new SqliteConnection("Data Source=" + Path.Combine(m_dataPath, s_net + (23 + i), "MultiplayerDB.bytes")))
                {
                    db.Open();
                    Assert.Equal("1 0 0 1 1", Scalar(db, "SELECT COUNT(*) || ' ' || endedPrematurely || ' ' || localDisconnect || ' ' || (SELECT SUM(goals) || ' ' || SUM(isOpponent) FROM MatchupTeamResult) " +
                                                        "FROM MatchupLocal m JOIN OpponentLocal o ON m.opponentId = o.id"));
                }
            }
        }

        /// <summary>
        /// One side drops out of a running match (its process ends): the other ends the match early
        /// with the leave message, returns to the multiplayer menu and writes the match to the multiplayer database as cut short by the
        /// opponent, with both teams' results.
        /// </summary>
        [Fact]
        public void AnOpponentWhoDropsEndsTheMatchEarlyAndItIsRecorded()
        {
            string ready = "wait 20 Squad/Header: \nrealtime 2\ncall Canvas/MenuRoot/Menus/Squad UISquadMenu.ReadyForMatch\nwait 30 HomeTeam: \nrealtime 2\n";
            string[] output = RunTwoHosts(
                s_net + "25", ToMultiplayer + "wait 20 Opponents/Row/Team\ncall " + Menu + "/ListedGames/Opponents/Row UIMultiplayerOpponentRow.Select\n" + ready + "wait 20 LoadingScene/Header: Your opponent lost the connection.\nwait 30 Multiplayer/Header: Multiplayer\n",
                s_net + "26", ToMultiplayer + "wait 20 JoinRequest/Opponent/Team\ncall " + Menu + "/JoinRequest UIMultiplayerJoinRequest.Accept\n" + ready);

            Assert.False((output[0] + output[1]).Contains("timeout"), output[0] + "\n====\n" + output[1]);
            using (SqliteConnection db = new SqliteConnection("Data Source=" + Path.Combine(m_dataPath, s_net + "25", "MultiplayerDB.bytes")))
            {
                db.Open();
                Assert.Equal("1 1 0", Scalar(db, "SELECT COUNT(*) || ' ' || endedPrematurely || ' ' || localDisconnect FROM MatchupLocal"));
                Assert.Equal("1", Scalar(db, "SELECT COUNT(*) FROM OpponentLocal o JOIN MatchupLocal m ON m.opponentId = o.id"));
                Assert.Equal("0 1", Scalar(db, "SELECT SUM(goals) || ' ' || SUM(isOpponent) FROM MatchupTeamResult r JOIN MatchupLocal m ON r.matchupId = m.id"));
            }
        }

        /// <summary>How many players of a positions listing bear the name.</summary>
        private static int Listed(string listing, string name)
        {
            return listing.Split('\n').Count(line => line.StartsWith("  " + name + " "));
        }

        private static string Scalar(SqliteConnection db, string sql)
        {
            using (SqliteCommand command = new SqliteCommand(sql, db))
                return command.ExecuteScalar().ToString();
        }
    }
}
