/*
 * Holds one match participant's name, side, host role, connection id and team, and sends them as a
 * UserInfo message. It writes the name and side, then hands the rest to MPTeamInfo.
 */
using UnityEngine.Networking;
using UnityEngine;

//Local class to help when dealing with a new user connection
//We use this to store everything about the use, including networking info...
public class MPUser : INetworkMessage {
	#region Data
	private bool isReadyForMatch = false;

	public short type {
		get {
			return (short)NetworkingMessageTypes.UserInfo;
		}
		set {
			throw new UnityEngine.UnityException ("Can't alter message type!");
		}
	}

	public bool isLocal {
		get;
		private set;
	}
	public int? peerId {
		get;
		private set;
	}
	public string name {
		get;
		private set;
	}
	public MPTeamInfo teamInfo {
		get;
		private set;
	}
	public MPTeam team {
		get;
		private set;
	}

	public bool isHost {
		get;
		private set;
	}
	public bool isHomeTeam {
		get;
		set;
	}
	/// <summary>
	/// Readiness needs a peer id. Without one, the getter returns false (logging an error if the
	/// flag was set anyway) and the setter throws.
	/// </summary>
	public bool isReady {
		get {
			if (!peerId.HasValue) {
				//No connection possible
				if (isReadyForMatch) {
					Debug.LogError ("User is marked as ready but has no peer id!");
				}
				return false;
			}
			return isReadyForMatch;
		}
		set {
			if (!peerId.HasValue) {
				throw new UnityEngine.UnityException ("User can't be marked as ready when peer id isn't set!");
			}
			isReadyForMatch = value;
		}
	}

	/// <summary>
	/// Remote user: the empty MPTeamInfo is filled later by Deserialize.
	/// </summary>
	public MPUser (bool isHost) {
		this.isHost = isHost;
		this.isLocal = false;

		teamInfo = new MPTeamInfo ();
	}
	/// <summary>
	/// Local user: the host gets isHomeTeam false, so the joining side plays at home.
	/// </summary>
	public MPUser (string displayName, string teamName, FullTeamData teamData, bool isHost) {
		this.isLocal = true;
		this.isHost = isHost;
		this.isHomeTeam = !isHost;

		name = displayName;
		teamInfo = new MPTeamInfo (teamName, teamData);
	}
	#endregion

	#region Methods
	public void SetPeerId (int peerId) {
		this.peerId = peerId;
	}

	public bool Serialize (NetworkWriter writer) {
		writer.Write (name);
		writer.Write (isHomeTeam);

		return teamInfo.SerializeBase (writer);
	}
	/// <summary>
	/// Reads in the order Serialize writes: name, side, then team data.
	/// </summary>
	public bool Deserialize (NetworkReader reader) {
		name = reader.ReadString ();
		isHomeTeam = reader.ReadBoolean ();

		teamInfo.Deserialize (reader);

		return true;
	}

	public void SetupForMatch (Team gameTeam) {
		team = gameTeam.gameObject.AddComponent <MPTeam> ();
		team.SetupForMatch (isLocal);
	}
	#endregion
}
