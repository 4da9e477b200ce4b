/*
 * Packs a team's identity, kit strings, formation and line-up onto a UNet stream and rebuilds them
 * on the other side. SerializeBase writes a leading true flag and the full team block, then falls
 * through to SerializeUpdate, which records each player's id, position and pitch index in
 * playersSourceInfo and writes them. A standalone update leads with false instead. Deserialize
 * uses that flag to decide whether the team block follows, reads the formation and players, and
 * FillTeamPlayers turns the ids into PlayerData from the database.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

/// <summary>
/// Used to serialize and deserialize a team when starting a multiplayer match...
/// </summary>
public class MPTeamInfo {
	#region Data
	public string name {
		get;
		private set;
	}
	public Dictionary<int, TeamPlayerInfo> playersSourceInfo {
		get;
		private set;
	}
	public FullTeamData teamData {
		get;
		private set;
	}

	public MPTeamInfo () {
	}
	public MPTeamInfo (string teamName, FullTeamData data) {
		name = teamName;
		teamData = data;
	}
	#endregion

	#region Methods
	/// <summary>
	/// Field order must match Deserialize exactly: flag, team id, name, then sixteen kit strings in
	/// four groups. teamData must be set, because the parameterless constructor leaves it null.
	/// </summary>
	public bool SerializeBase (NetworkWriter writer) {

		writer.Write (true);

		writer.Write (teamData.id);
		writer.Write (name);
		//Write home/away team names
		writer.Write (teamData.homeKit);
		writer.Write (teamData.awayKit);

		writer.Write (teamData.goalkeeperHomeKit);
		writer.Write (teamData.goalkeeperAwayKit);

		//Write home kit info
		writer.Write (teamData.homeKitShirt);
		writer.Write (teamData.homeKitShirtAddition);
		writer.Write (teamData.homeKitShorts);

		//Write away kit info
		writer.Write (teamData.awayKitShirt);
		writer.Write (teamData.awayKitShirtAddition);
		writer.Write (teamData.awayKitShorts);

		//Write goalkeeper home kit info
		writer.Write (teamData.goalkeeperHomeKitShirt);
		writer.Write (teamData.goalkeeperHomeKitShirtAddition);
		writer.Write (teamData.goalkeeperHomeKitShorts);

		//Write goalkeeper away kit info
		writer.Write (teamData.goalkeeperAwayKitShirt);
		writer.Write (teamData.goalkeeperAwayKitShirtAddition);
		writer.Write (teamData.goalkeeperAwayKitShorts);

		return SerializeUpdate (writer);
	}
	/// <summary>
	/// isStandalone writes the false flag that tells Deserialize to skip the team block.
	/// SerializeBase passes false because it has already written true. playersSourceInfo is rebuilt
	/// on every call, and Add throws if two players share an id.
	/// </summary>
	public bool SerializeUpdate (NetworkWriter writer, bool isStandalone = false) {
		if (isStandalone) {
			writer.Write (false);
		}

		writer.Write ((byte)teamData.selectedFormation);

		List <PlayerData> players = teamData.GetMultiplayerPlayers ();
		playersSourceInfo = new Dictionary<int, TeamPlayerInfo> ();
		for (int n = 0; n < players.Count; n++) {
			PlayerData player = players[n];

			// realId is copied from id before it becomes the dictionary key and the id sent on the
			// wire.
			player.realId = player.id;

			TeamPlayerInfo info = new TeamPlayerInfo ()
			{
				id = player.realId,
				position = player.DynamicInfo.CurrentPosition,
				index = player.DynamicInfo.PitchIndex
			};

			playersSourceInfo.Add (info.id, info);
		}

		writer.Write (playersSourceInfo.Count);
		foreach (var player in playersSourceInfo) {
			TeamPlayerInfo info = player.Value;
			writer.Write (info.id);
			writer.Write ((byte)info.position);
			writer.Write ((byte)info.index);
		}

		return true;
	}
	/// <summary>
	/// Returns false when the player count can't fit in the unread bytes. When the leading flag is
	/// false, teamData must already hold a team from an earlier full read, because the formation is
	/// written straight into it.
	/// </summary>
	public bool Deserialize (NetworkReader reader) {

		if (reader.ReadBoolean ()) {
			int teamId = reader.ReadInt32 ();

			if (teamData == null) {
				//Load in the team data from file
				teamData = CareerTeamDataManager.GetFullTeamData(teamId);
			}

			string teamName = reader.ReadString ();
			teamData.name = teamName;
			name = teamName;
			//Read home/away team names
			teamData.homeKit = reader.ReadString ();
			teamData.awayKit = reader.ReadString ();

			teamData.goalkeeperHomeKit = reader.ReadString ();
			teamData.goalkeeperAwayKit = reader.ReadString ();

			//Read home kit info
			teamData.homeKitShirt = reader.ReadString ();
			teamData.homeKitShirtAddition = reader.ReadString ();
			teamData.homeKitShorts = reader.ReadString ();

			//Read away kit info
			teamData.awayKitShirt = reader.ReadString ();
			teamData.awayKitShirtAddition = reader.ReadString ();
			teamData.awayKitShorts = reader.ReadString ();

			//Read goalkeeper home kit info
			teamData.goalkeeperHomeKitShirt = reader.ReadString ();
			teamData.goalkeeperHomeKitShirtAddition = reader.ReadString ();
			teamData.goalkeeperHomeKitShorts = reader.ReadString ();

			//Read goalkeeper away kit info
			teamData.goalkeeperAwayKitShirt = reader.ReadString ();
			teamData.goalkeeperAwayKitShirtAddition = reader.ReadString ();
			teamData.goalkeeperAwayKitShorts = reader.ReadString ();
		}

		teamData.selectedFormation = (EFormationType)reader.ReadByte ();

		playersSourceInfo = new Dictionary<int, TeamPlayerInfo> ();
		int count = reader.ReadInt32 ();
		//Each player entry is an int id followed by a position byte and a pitch index byte
		int remainingBytes = reader.Length - (int)reader.Position;
		// Each entry takes 6 bytes, so with 20 bytes left at most 3 players are accepted. A
		// negative or larger count is rejected before any entry is read.
		if (count < 0 || count > remainingBytes / (sizeof (int) + 2)) {
			return false;
		}
		for (uint playerIndex = 0; playerIndex < count; playerIndex++) {
			TeamPlayerInfo playerInfo = new TeamPlayerInfo ()
			{
				id = reader.ReadInt32 (),
				position = (EFormationPosition)reader.ReadByte (),
				index = (EPitchIndex)reader.ReadByte ()
			};

			// The indexer is used here, so a repeated id keeps the last entry instead of throwing.
			playersSourceInfo [playerInfo.id] = playerInfo;
		}

		FillTeamPlayers ();

		return true;
	}
	/// <summary>
	/// The database is queried only when ids were received; an empty list gives a team with no
	/// players. Each returned player is looked up by realId to restore its received position and
	/// pitch index.
	/// </summary>
	private void FillTeamPlayers () {
		//Get a list of ids from the current team...
		List <int> ids = new List <int> ();
		foreach (var item in playersSourceInfo) {
			ids.Add (item.Value.id);
		}

		List <PlayerData> players = (ids.Count > 0) ? DatabaseManager.Instance.GetPlayers (new List <int> (ids), null) : new List<PlayerData>();
		foreach (var player in players) {
			player.realId = player.id;
		}
		teamData.Players = new List<PlayerData> (players);

		foreach (PlayerData player in teamData.Players) {
			player.CreateEmptyDynamicInfo ();
			player.SetFormations ();
			TeamPlayerInfo info = playersSourceInfo [player.realId];
			// The received position also becomes StartPosition. It is applied after dynamic info
			// and formations are set up.
			player.DynamicInfo.CurrentPosition = player.StartPosition = info.position;
			player.DynamicInfo.PitchIndex = info.index;
		}

		//We sort here, so menus (formation/head to head) are presented properly
		teamData.Players.Sort (FormationPositionHelper.PitchIndexSort);
	}
	#endregion

	#region TeamPlayerInfo
	/// <summary>
	/// The defaults mark an unset entry: id -1 and the Benched pitch index.
	/// </summary>
	public class TeamPlayerInfo {
		public int id = -1;
		public EFormationPosition position;
		public EPitchIndex index = EPitchIndex.Benched;
	}
	#endregion
}
