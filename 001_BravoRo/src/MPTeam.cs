/*
 * Keeps one team in step between peers. On the local side, LateUpdate marks which field players
 * are Controlled and sends an unreliable team packet every frame: receiver and best-positioned
 * changes, the offside line, one MPPlayer record per field player, and an optional benched player
 * during a substitution. The remote side reads that layout back, applies team state and passes
 * each record to its MPPlayer, while the MPPlayerAI attached in SetupForMatch moves the players.
 * Tackles on remote players go the other way as a reliable one-shot Tackle message. SetupForMatch
 * builds the player maps and subscribes to events; OnDestroy removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(Team))]
public class MPTeam : MonoBehaviour, INetworkMessage
{
	/// <summary>
	/// Every field and bench player keyed by realId; Dictionary.Add in SetupForMatch throws if two
	/// players share an id.
	/// </summary>
	private Dictionary<int, MPPlayer> allPlayers = new Dictionary<int, MPPlayer>();
	/// <summary>
	/// Field players in packet order; on the remote side its count sets how many player records
	/// Deserialize reads.
	/// </summary>
	private List<MPPlayer> allFieldPlayers = new List<MPPlayer>();
	private List<MPPlayer> supportRunners = new List<MPPlayer>();
	/// <summary>
	/// Opposing tacklers mapped to the realtimeSinceStartup of their last stand tackle on this
	/// team's players; DeserializeTackle on the other team reads it as a one-second nudge block.
	/// </summary>
	private Dictionary<Player, float> tackleCooldownMapping = new Dictionary<Player, float>();

	private Team team;
	private TeamAI teamAI;
	private MPPlayer controlledPlayer;
	private MPPlayer benchedPlayer;
	private Player lastReceiver;
	private Player lastBestPositionedPlayer;
	private bool isLocal;
	/// <summary>
	/// Seconds left until the next state refresh in LateUpdate.
	/// </summary>
	private float sendWait;
	/// <summary>
	/// One-shot writer for the next non-local Serialize; set by OnTackled and cleared after use.
	/// </summary>
	private Action<NetworkWriter> remoteSendTunnel;
	/// <summary>
	/// False from sequence start until the players are ready or the sequence ends; while it is
	/// false during a sequence, incoming packets are dropped but still report success.
	/// </summary>
	private bool readyInSequence;

	public MPTeam()
	{
    }

    public short type
	{
		get
		{
			return (short)MPGame.EPacketType.TeamSync;
		}
		set
		{
			throw new UnityException("Can't alter message type!");
		}
	}

	public MPGoalKeeper goalKeeper { get; private set; }

	public MPSubstitution subsitution { get; private set; }

	private void Awake()
	{
		this.team = base.gameObject.GetComponent<Team>();
		this.teamAI = base.gameObject.GetComponent<TeamAI>();
	}

	private void OnDestroy()
	{
		SequenceOverseer.OnSequenceActivated -= this.OnSequenceActivated;
		SequenceOverseer.OnSequenceDeactivated -= this.OnSequenceDeactivated;
		Sequence.OnPlayersReady -= this.OnSequencePlayersReady;
		PlayerController.OnPlayerControlledChange -= this.OnPlayerControlChanged;
		Ball.EventBallPossessionChanged -= this.OnBallPossessionChanged;
		Ball.EventBallPositionChanged -= this.OnBallPositionChanged;
		SubstitutionManager.EventSubstitutionSwapEnd -= this.OnSubsitutionPerformed;
		Player.EventTackleOccurred -= this.OnTackled;
		SupportRunners.OnSupportRunAll -= this.OnSupportRunnerLocal;
	}

	/// <summary>
	/// Must run before the first local LateUpdate, which reads subsitution.
	/// </summary>
	public void SetupForMatch(bool isLocal)
	{
		this.isLocal = isLocal;
		foreach (Player player in this.team.AllFieldPlayers)
		{
			MPPlayer mpplayer = new MPPlayer(player, this);
			this.allFieldPlayers.Add(mpplayer);
			this.allPlayers.Add(mpplayer.id, mpplayer);
			// Remote outfield players stop their own physics update and are driven by MPPlayerAI;
			// keepers are left to MPGoalKeeper.
			if (!isLocal && !player.IsGoalKeeper)
			{
				player.Physics.DisableUpdate = true;
				player.gameObject.AddComponent<MPPlayerAI>().Setup(mpplayer);
			}
		}
		foreach (Player benchPlayer in this.team.BenchedPlayers)
		{
			MPPlayer benchMPPlayer = new MPPlayer(benchPlayer, this);
			this.allPlayers.Add(benchMPPlayer.id, benchMPPlayer);
			if (!isLocal)
			{
				benchPlayer.gameObject.AddComponent<MPPlayerAI>().Setup(benchMPPlayer);
			}
		}
		SequenceOverseer.OnSequenceActivated += this.OnSequenceActivated;
		SequenceOverseer.OnSequenceDeactivated += this.OnSequenceDeactivated;
		Sequence.OnPlayersReady += this.OnSequencePlayersReady;
		// The local side reports control, substitutions and support runs; the remote side reacts
		// to ball and tackle events and to substitutions received from the network.
		if (isLocal)
		{
			PlayerController.OnPlayerControlledChange += this.OnPlayerControlChanged;
			SubstitutionManager.EventSubstitutionSwapEnd += this.OnSubsitutionPerformed;
			SupportRunners.OnSupportRunAll += this.OnSupportRunnerLocal;
		}
		else
		{
			Ball.EventBallPossessionChanged += this.OnBallPossessionChanged;
			Ball.EventBallPositionChanged += this.OnBallPositionChanged;
			Player.EventTackleOccurred += this.OnTackled;
			MPSubstitution.OnSubsPerformed += this.OnSubsitutionPerformed;
		}
		this.goalKeeper = new MPGoalKeeper(this.team.GoalKeeper.PlayerAI.GoalKeeperAI, isLocal);
		this.subsitution = new MPSubstitution(isLocal);
		this.team.DisableUpdate = !isLocal;
	}

	private void OnPlayerControlChanged(Player player)
	{
		// A goalkeeper or no player leaves no controlled MPPlayer; an unknown realId would throw
		// KeyNotFoundException.
		this.controlledPlayer = ((!(player != null) || player.IsGoalKeeper) ? null : this.allPlayers[player.Info.realId]);
	}

	private void OnSequenceActivated(ESequenceType type)
	{
		this.readyInSequence = false;
		this.team.ClearAll();
		if (this.isLocal)
		{
			this.supportRunners.Clear();
		}
		else
		{
			foreach (KeyValuePair<int, MPPlayer> keyValuePair in this.allPlayers)
			{
				// Remote players lose Controlled until a later packet sets it again.
				keyValuePair.Value.state = MPPlayer.EState.None;
			}
		}
	}

	private void OnSequenceDeactivated(ESequenceType type)
	{
		this.readyInSequence = true;
		foreach (MPPlayer mpplayer in this.allFieldPlayers)
		{
			mpplayer.OnSequenceDeactived();
		}
	}

	private void OnSequencePlayersReady()
	{
		this.readyInSequence = true;
	}

	private void OnSupportRunnerLocal(Player player, bool isSupporting)
	{
		// These events fire for both teams, so players of other teams are ignored.
		if (this.team != player.Team)
		{
			return;
		}
		if (player == Ball.Instance.PlayerInPossession)
		{
			Debug.LogError("GOT SUPPORT RUNNER THAT HAS THE BALL!");
		}
		MPPlayer mpplayer = this.allPlayers[player.Info.realId];
		// Repeat adds are ignored, and removing an absent runner is a no-op.
		if (isSupporting && this.supportRunners.Contains(mpplayer))
		{
			return;
		}
		if (isSupporting)
		{
			this.supportRunners.Add(mpplayer);
		}
		else
		{
			this.supportRunners.Remove(mpplayer);
		}
	}

	private void OnBallPossessionChanged(Player playerInPossession, Player previousPlayer)
	{
		if (GameSession.IsRunningAnySequence)
		{
			return;
		}
		// On the remote side, this team's new ball holder has its AI turned off; otherwise a
		// previous holder from this team gets its AI back.
		if (playerInPossession != null && playerInPossession.Team == this.team)
		{
			playerInPossession.PlayerAI.enabled = false;
		}
		else if (previousPlayer != null && previousPlayer.Team == this.team)
		{
			previousPlayer.PlayerAI.enabled = true;
		}
	}

	private void OnBallPositionChanged(Vector3 ballPosition, Cell ballCell)
	{
		if (GameSession.IsRunningAnySequence)
		{
			return;
		}
		int ballCellId = PitchPositionHelper.GetBallCellId(ballCell);
		Player playerInPossession = Ball.Instance.PlayerInPossession;
		foreach (Player player in this.team.FieldPlayers)
		{
			// Only players not driven by network data are placed by the team's cell for this ball
			// cell; the holder, receiver and one-two passer keep their desired positions but still
			// get their AI zone moved.
			if (this.allPlayers[player.Info.realId].state == MPPlayer.EState.None)
			{
				Cell playerCell = this.team.GetPlayerCell(ballCellId, (int)player.PitchIndex);
				if (player != playerInPossession && player != this.team.Receiver && player != this.team.OneTwoPasser)
				{
					player.Physics.SetDesiredPosition(playerCell);
				}
				player.PlayerAI.UpdateAIZonePosition(PitchPositionHelper.GetPlayerCellPosition(playerCell, player.IsOnLeftSide));
			}
		}
	}

	private void OnSubsitutionPerformed(Team team, Player fieldPlayer, Player benchedPlayer)
	{
		if (this.team != team)
		{
			return;
		}
		// A keeper swap is handed to MPGoalKeeper and leaves the field list alone.
		if (this.goalKeeper.IsControllingKeeper(fieldPlayer.PlayerAI.GoalKeeperAI))
		{
			if (benchedPlayer.PlayerAI.GoalKeeperAI == null)
			{
				Debug.LogError("Failed to swap goal keeper, benched player doesn't have the GK AI!");
				return;
			}
			this.goalKeeper.ChangeKeeper(benchedPlayer.PlayerAI.GoalKeeperAI);
		}
		else
		{
			MPPlayer outgoingMPPlayer = this.allPlayers[fieldPlayer.Info.realId];
			MPPlayer incomingMPPlayer = this.allPlayers[benchedPlayer.Info.realId];
			// The outgoing MPPlayer moves out of field players and the benched one moves in, so
			// the packet order and count stay in step on both sides.
			if (!this.allFieldPlayers.Contains(outgoingMPPlayer))
			{
				Debug.LogError("Field player isn't in MP field players, can't be removed from field!");
				return;
			}
			this.allFieldPlayers.Remove(outgoingMPPlayer);
			this.allFieldPlayers.Add(incomingMPPlayer);
		}
	}

	private void LateUpdate()
	{
		if (!this.isLocal || GameSession.State == EGameState.GameOver)
		{
			return;
		}
		// States refresh once the wait runs out, about every 0.05 s, while a packet goes out every
		// frame; e.g. frames of 0.016 s take the wait through 0.05, 0.034, 0.018, 0.002 and
		// -0.014, then the next frame refreshes and adds 0.05 to reach 0.036.
		if (this.sendWait <= 0f)
		{
			if (GameSession.IsMPSequenceTeamSyncable(null))
			{
				Sequence activeSequence = GameSession.SequenceOverseer.ActiveSequence;
				int controlledCount = 0;
				foreach (MPPlayer mpplayer in this.allFieldPlayers)
				{
					// NeedSerialize is always true, so a player is Controlled unless the active
					// sequence controls it; None players still send their id and state byte.
					if (mpplayer.NeedSerialize() && (activeSequence == null || !activeSequence.GetIsPlayerControlled(mpplayer.player)))
					{
						mpplayer.state = MPPlayer.EState.Controlled;
						controlledCount++;
					}
					else
					{
						mpplayer.state = MPPlayer.EState.None;
					}
				}
			}
			else
			{
				// When the team isn't syncable, every field player is sent as None.
				foreach (MPPlayer fieldPlayer in this.allFieldPlayers)
				{
					fieldPlayer.state = MPPlayer.EState.None;
				}
			}
			this.sendWait += 0.05f;
		}
		else
		{
			this.sendWait -= Time.deltaTime;
		}
		// Runs after the state pass on every frame, so players in a substitution are forced back
		// to Controlled.
		this.AddSubsPlayers();
		MPClient.Send(this, DeliveryIntent.UNRELIABLE);
	}

	private void AddSubsPlayers()
	{
		// Only during an active substitution: the outgoing player is marked Controlled, and the
		// incoming one is tracked so it is sent after the field players.
		if (this.subsitution.isActive)
		{
			if (this.subsitution.fieldPlayer != null)
			{
				this.allPlayers[this.subsitution.fieldPlayer.Info.realId].state = MPPlayer.EState.Controlled;
			}
			if (this.benchedPlayer == null && this.subsitution.benchedPlayer != null)
			{
				this.benchedPlayer = this.allPlayers[this.subsitution.benchedPlayer.Info.realId];
			}
			else if (this.benchedPlayer != null && this.subsitution.benchedPlayer == null)
			{
				this.benchedPlayer = null;
			}
			if (this.benchedPlayer != null)
			{
				this.benchedPlayer.state = MPPlayer.EState.Controlled;
			}
		}
	}

	public bool Serialize(NetworkWriter writer)
	{
		writer.Write(this.isLocal);
		if (this.isLocal)
		{
			// Receiver and best positioned player are sent only when they differ from the last
			// value written, each as a flag followed by a realId.
			bool receiverChanged = team.Receiver != this.lastReceiver;
			writer.Write(receiverChanged);
			if (receiverChanged)
			{
				bool hasReceiver = team.Receiver != null;
				writer.Write(hasReceiver);
				if (hasReceiver)
				{
					writer.Write(team.Receiver.Info.realId);
				}
				lastReceiver = team.Receiver;
			}
			// A null best positioned player is never sent; the remote keeps its previous one.
			bool bestPositionedChanged = team.BestPositionedPlayer != null && team.BestPositionedPlayer != this.lastBestPositionedPlayer;
			writer.Write(bestPositionedChanged);
			if (bestPositionedChanged)
			{
				Player bestPositionedPlayer = team.BestPositionedPlayer;
				writer.Write(bestPositionedPlayer.Info.realId);
				this.lastBestPositionedPlayer = bestPositionedPlayer;
			}
			writer.Write(team.OffsideLine);
			foreach (MPPlayer mpplayer in this.allFieldPlayers)
			{
				mpplayer.Serialize(writer);
			}
			// A flag tells the reader whether one more player record follows.
			if (this.benchedPlayer != null)
			{
				writer.Write(true);
				this.benchedPlayer.Serialize(writer);
			}
			else
			{
				writer.Write(false);
			}
		}
		else
		{
			// The non-local side only sends the message that OnTackled prepared; the tunnel is
			// cleared so that message is written once.
			if (this.remoteSendTunnel == null)
			{
				Debug.LogError("Can't send remote message without tunnel set!");
				return false;
			}
			this.remoteSendTunnel(writer);
			this.remoteSendTunnel = null;
		}
		return true;
	}

	public bool Deserialize(NetworkReader reader)
	{
		if (GameSession.IsRunningAnySequence && !this.readyInSequence)
		{
			return true;
		}
		if (this.isLocal)
		{
			// The local side only expects typed messages, and Tackle is the sole type.
			MPTeam.ERemoteMessageType messageType = (MPTeam.ERemoteMessageType)reader.ReadByte();
			if (messageType == MPTeam.ERemoteMessageType.Tackle)
			{
				return this.DeserializeTackle(reader);
			}
			Debug.LogWarning("Unknown remote message type: " + messageType);
			return false;
		}
		else
		{
			// Reads the receiver delta in the order Serialize writes it: changed flag,
			// has-receiver flag, then realId. With no change, Defender is cleared.
			if (reader.ReadBoolean())
			{
				if (reader.ReadBoolean())
				{
					int realId = reader.ReadInt32();
					MPPlayer mpplayer = this.allFieldPlayers.Find((MPPlayer p) => p.id == realId);
					if (mpplayer != null)
					{
						team.SetReceiver(mpplayer.player, null, null, false);
					}
					else
					{
						Debug.LogError("Failed to get defending player from id: " + realId);
					}
				}
				else
				{
					team.SetReceiver(null, null, null, false);
				}
			}
			else
			{
				team.Defender = null;
			}
			if (reader.ReadBoolean())
			{
				int realId = reader.ReadInt32();
				MPPlayer bestPositioned = this.allFieldPlayers.Find((MPPlayer p) => p.id == realId);
				if (bestPositioned != null)
				{
					team.BestPositionedPlayer = bestPositioned.player;
				}
				else
				{
					Debug.LogError("Failed to get defending player from id: " + realId);
				}
			}
			team.OffsideLine = reader.ReadSingle();
			// One record per entry in allFieldPlayers; each record carries its own id, so the
			// order need not match, but the counts must.
			for (int i = 0; i < this.allFieldPlayers.Count; i++)
			{
				this.DeserializePlayer(reader);
			}
			if (reader.ReadBoolean())
			{
				this.DeserializePlayer(reader);
			}
			return true;
		}
	}

	/// <summary>
	/// Reads the id that MPPlayer.Serialize wrote first, then hands the rest of the record to that
	/// MPPlayer.
	/// </summary>
	private bool DeserializePlayer(NetworkReader reader)
	{
		int playerId = reader.ReadInt32();
		if (!this.allPlayers.ContainsKey(playerId))
		{
			Debug.LogError("MPTeam::Deserialize => No player with id: " + playerId);
			return false;
		}
		this.allPlayers[playerId].Deserialize(reader);
		return true;
	}

	private void OnTackled(Player tacklingPlayer, Player target, Vector2 direction, float tackleAngle, bool slideTackle, bool wasInjured)
	{
		// Subscribed only on the remote team, so this handles tackles on remote players.
		if (target.Team != this.team)
		{
			return;
		}
		MPPlayer mpplayer;
		if (!this.allPlayers.TryGetValue(target.Info.realId, out mpplayer))
		{
			return;
		}
		if (!slideTackle)
		{
			// Only stand tackles start the one-second nudge block; slide tackles are not recorded.
			if (this.tackleCooldownMapping.ContainsKey(tacklingPlayer))
			{
				this.tackleCooldownMapping[tacklingPlayer] = Time.realtimeSinceStartup;
			}
			else
			{
				this.tackleCooldownMapping.Add(tacklingPlayer, Time.realtimeSinceStartup);
			}
		}
		// The values are captured now and written when Serialize runs; the injury flag follows
		// only for slide tackles.
		this.remoteSendTunnel = delegate(NetworkWriter writer)
		{
			writer.Write((byte)MPTeam.ERemoteMessageType.Tackle);
			writer.Write(tacklingPlayer.Info.realId);
			writer.Write(target.Info.realId);
			writer.Write(direction);
			writer.Write(tackleAngle);
			writer.Write(slideTackle);
			if (slideTackle)
			{
				writer.Write(wasInjured);
			}
		};
		MPClient.Send(this, DeliveryIntent.RELIABLE);
	}

	private bool DeserializeTackle(NetworkReader reader)
	{
		int tacklerId = reader.ReadInt32();
		int targetId = reader.ReadInt32();
		Vector2 direction = reader.ReadVector2();
		float tackleAngle = reader.ReadSingle();
		bool slideTackle = reader.ReadBoolean();
		// The injury flag is read only for slide tackles, matching the writer.
		bool wasInjured = slideTackle && reader.ReadBoolean();
		if (!this.allPlayers.ContainsKey(targetId))
		{
			Debug.LogError("Failed to deserialize tackle, no player by id: " + targetId);
			return false;
		}
		MPPlayer mpplayer = this.allPlayers[targetId];
		// The tackler belongs to the opponent-controlled team.
		Player player = TeamManager.Instance.OpponentControlledTeam.FindPlayerByRealId(tacklerId);
		if (player == null)
		{
			Debug.LogError("Failed to deserialize tackle, no player (tackler) by id: " + tacklerId);
			return false;
		}
		// The stand-tackle times are recorded by OnTackled, which runs on the MPTeam of the tackler's (remote) team.
		Dictionary<Player, float> tackleCooldownMapping = player.Team.GetComponent<MPTeam>().tackleCooldownMapping;
		// Slide tackles always apply. A stand tackle nudges unless the target itself made a stand
		// tackle under a second ago, as recorded in the tackler's team's map; e.g. a stand tackle
		// at 10.0 blocks nudges until 11.0.
		if (slideTackle)
		{
			player.SlideTackle(mpplayer.player, new bool?(wasInjured));
		}
		else if (!tackleCooldownMapping.ContainsKey(mpplayer.player) || tackleCooldownMapping[mpplayer.player] + 1f < Time.realtimeSinceStartup)
		{
			mpplayer.player.Nudged(player, direction);
		}
        else
        {
			Debug.LogWarning("PREVENTED NUDGE ON PLAYER: " + mpplayer.player);
        }
        // A zero wait makes the next LateUpdate refresh player states at once.
        this.sendWait = 0f;
		return true;
	}

	private enum ERemoteMessageType
	{
		Tackle
	}
}
