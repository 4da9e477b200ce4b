/*
 * Syncs substitutions as messages of two kinds: Update carries the requested and active flags, and
 * PlayerSubbed carries the team side plus the realIds of the outgoing and incoming players. A
 * local instance follows SubstitutionManager events and sends each step reliably: request, start,
 * swap begin storing the field player, swap end adding team and benched player, and done clearing
 * the flags. A receiving instance turns Update flags into the static callbacks, and on
 * PlayerSubbed it carries out the swap before raising OnSubsPerformed. MPTeam reads isActive,
 * fieldPlayer and benchedPlayer to choose which players to sync during a substitution.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class MPSubstitution : INetworkMessage
{
	public MPSubstitution(bool isLocal)
	{
		this.isLocal = isLocal;
		// Remote instances hook no SubstitutionManager events; they only read messages.
		if (isLocal)
		{
			// A newer local instance takes over the SubstitutionManager handlers from the previous one.
			if (MPSubstitution.localInstance != null)
			{
				SubstitutionManager.EventSubstitutionRequested -= MPSubstitution.localInstance.OnSubsRequested;
				SubstitutionManager.EventSubstitutionStart -= MPSubstitution.localInstance.OnSubsStart;
				SubstitutionManager.EventSubstitutionDone -= MPSubstitution.localInstance.OnSubsEnd;
				SubstitutionManager.EventSubstitutionSwapBegin -= MPSubstitution.localInstance.OnSubSwapBegin;
				SubstitutionManager.EventSubstitutionSwapEnd -= MPSubstitution.localInstance.OnSubSwapEnd;
			}
			MPSubstitution.localInstance = this;
			SubstitutionManager.EventSubstitutionRequested += this.OnSubsRequested;
			SubstitutionManager.EventSubstitutionStart += this.OnSubsStart;
			SubstitutionManager.EventSubstitutionDone += this.OnSubsEnd;
			SubstitutionManager.EventSubstitutionSwapBegin += this.OnSubSwapBegin;
			SubstitutionManager.EventSubstitutionSwapEnd += this.OnSubSwapEnd;
		}
	}

	~MPSubstitution()
	{
		SubstitutionManager.EventSubstitutionRequested -= this.OnSubsRequested;
		SubstitutionManager.EventSubstitutionStart -= this.OnSubsStart;
		SubstitutionManager.EventSubstitutionDone -= this.OnSubsEnd;
		SubstitutionManager.EventSubstitutionSwapBegin -= this.OnSubSwapBegin;
		SubstitutionManager.EventSubstitutionSwapEnd -= this.OnSubSwapEnd;
	}

	public static bool RemoteSubsActive { get; set; }

	public short type
	{
		get
		{
			return (short)MPGame.EPacketType.SubsSync;
		}
		set
		{
			throw new UnityException("Can't alter message type!");
		}
	}

	public bool isRequested { get; private set; }

	public bool isActive { get; private set; }

	public Player fieldPlayer { get; private set; }

	public Player benchedPlayer { get; private set; }

	private void OnSubsRequested()
	{
		// A repeated request is dropped with a warning and nothing is sent.
		if (this.isRequested)
		{
			Debug.LogWarning("Already requested...");
			return;
		}
		this.isRequested = true;
		this.isActive = false;
		this.message = MPSubstitution.EMessage.Update;
		MPClient.Send(this, DeliveryIntent.RELIABLE);
	}

	private void OnSubsStart(Team team)
	{
		if (this.isActive)
		{
			Debug.LogWarning("Already started...");
			return;
		}
		this.isRequested = false;
		this.isActive = true;
		this.message = MPSubstitution.EMessage.Update;
		MPClient.Send(this, DeliveryIntent.RELIABLE);
	}

	private void OnSubSwapBegin(Player player)
	{
		// Clearing the benched player makes MPTeam stop syncing the previous incoming player until
		// swap end names the new one.
		this.benchedPlayer = null;
		this.fieldPlayer = player;
	}

	private void OnSubSwapEnd(Team team, Player fieldPlayer, Player benchedPlayer)
	{
		// A mismatch is only logged; the message still carries the player stored at swap begin.
		if (this.fieldPlayer != fieldPlayer)
		{
			Debug.LogError("Beginning field player doesn't match ending field player!");
		}
		this.team = team;
		this.benchedPlayer = benchedPlayer;
		this.message = MPSubstitution.EMessage.PlayerSubbed;
		MPClient.Send(this, DeliveryIntent.RELIABLE);
	}

	private void OnSubsEnd(Team team)
	{
		this.message = MPSubstitution.EMessage.Update;
		this.benchedPlayer = null;
		this.isActive = false;
		this.isRequested = false;
		MPClient.Send(this, DeliveryIntent.RELIABLE);
		if (MPSubstitution.RemoteSubsActive)
		{
			Pause.PauseGame(false, false, true);
		}
	}

	public bool Serialize(NetworkWriter writer)
	{
		writer.Write((byte)this.message);
		// Update writes two flags; PlayerSubbed writes the team side and the outgoing and incoming
		// realIds.
		if (this.message == MPSubstitution.EMessage.Update)
		{
			writer.Write(this.isRequested);
			writer.Write(this.isActive);
		}
		else
		{
			writer.Write(this.team.IsLeftSide);
			writer.Write(this.fieldPlayer.Info.realId);
			writer.Write(this.benchedPlayer.Info.realId);
			// Clearing the field player after writing stops MPTeam.AddSubsPlayers from marking it
			// Controlled.
			this.fieldPlayer = null;
		}
		return true;
	}

	public bool Deserialize(NetworkReader reader)
	{
		if ((EMessage)reader.ReadByte() == EMessage.Update)
		{
			this.isRequested = reader.ReadBoolean();
			this.isActive = reader.ReadBoolean();
			// When not requested, active fires the started callback and inactive fires the ended
			// one, but only if both are set; requested fires the request callback. An active or
			// requested state with no matching callback is logged, while false/false with no
			// callbacks passes silently.
			if (!this.isRequested && MPSubstitution.OnRemoteSubsStarted != null && MPSubstitution.OnRemoteSubsEnded != null)
			{
				if (this.isActive)
				{
					MPSubstitution.OnRemoteSubsStarted();
				}
				else
				{
					MPSubstitution.OnRemoteSubsEnded();
				}
			}
			else if (this.isRequested && MPSubstitution.OnRemoteSubsRequested != null)
			{
				MPSubstitution.OnRemoteSubsRequested();
			}
			else if (this.isActive || this.isRequested)
			{
				Debug.LogError("Must have callbacks set for remote substitution!");
			}
		}
		else
		{
			// The side flag picks the team, matching the IsLeftSide value written by the sender.
			this.team = TeamManager.Instance.GetTeam(reader.ReadBoolean());
			this.fieldPlayer = this.team.FindPlayerByRealId(reader.ReadInt32());
			this.benchedPlayer = this.team.FindPlayerByRealId(reader.ReadInt32());
			if (this.fieldPlayer == null || this.benchedPlayer == null)
			{
				Debug.LogError("Failed to get players for subs!");
				// Returns true even here, so the packet still counts as read.
				return true;
			}
			this.team.SubstitutePlayer(this.fieldPlayer, this.benchedPlayer, false);
			if (MPSubstitution.OnSubsPerformed != null)
			{
				MPSubstitution.OnSubsPerformed(this.team, this.fieldPlayer, this.benchedPlayer);
			}
			// Received instances keep no players between messages.
			this.fieldPlayer = null;
			this.benchedPlayer = null;
			this.team = null;
		}
		return true;
	}

	public static Action OnRemoteSubsStarted;

	public static Action OnRemoteSubsEnded;

	public static Action OnRemoteSubsRequested = null;

	public static Action<Team, Player, Player> OnSubsPerformed;

	private MPSubstitution.EMessage message;

	private Team team;

	private bool isLocal;

	private static MPSubstitution localInstance;

	private enum EMessage
	{
		Update,
		PlayerSubbed
	}
}
