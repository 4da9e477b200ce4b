/*
 * Wraps one Player as a PlayerSync message record. The sender writes the realId, a state byte and,
 * for Controlled, a fixed block of physics values. On receipt the caller has already read the id,
 * so Deserialize starts at the state byte. It stores position, velocity, destination and facing
 * for MPPlayerAI to steer toward, and applies height and sliding at once. The received state also
 * turns the player's AI off while controlled data arrives, and back on when the state drops from
 * Controlled.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class MPPlayer : INetworkMessage
{
	/// <summary>
	/// State of the previous received record; a change from Controlled to None is what turns the AI
	/// back on.
	/// </summary>
	private MPPlayer.EState lastState;

	public MPPlayer(Player player, MPTeam team)
	{
		this.player = player;
        this.team = team;
    }

	public short type
	{
		get
		{
			return (short)MPGame.EPacketType.PlayerSync;
		}
		set
		{
			throw new UnityException("Can't alter message type!");
		}
	}

	public int id
	{
		get
		{
			return this.player.Info.realId;
		}
	}

	public MPTeam team { get; private set; }

	public MPPlayer.EState state { get; set; }

	public int skipUpdateOnFrame { get; private set; }

	public Player player { get; private set; }

	public Vector2 lastFacing { get; private set; }

	public Vector2 lastPosition { get; private set; }

	public Vector2 lastVelocity { get; private set; }

	public Vector2 lastDestination { get; private set; }

	public override string ToString()
	{
		return (!(this.player != null)) ? "Waiting for player..." : this.player.ToString();
	}

	public bool NeedSerialize()
	{
		return true;
	}

	public bool Serialize(NetworkWriter writer)
	{
		writer.Write(this.player.Info.realId);
		writer.Write((byte)this.state);
		if (this.state != MPPlayer.EState.None)
		{
			return this.SerializeControlled(writer);
		}
		return true;
	}

	private bool SerializeControlled(NetworkWriter writer)
	{
		// Position is pushed 0.05 s ahead by velocity, the same interval MPTeam adds to its send
		// wait; e.g. position (10, 0) with velocity (4, 0) is sent as (10.2, 0).
		writer.Write(this.player.Physics.Position + this.player.Physics.Velocity * 0.05f);
		writer.Write(this.player.Physics.Velocity);
		// During any sequence the destination sent is the current position; otherwise dribblers
		// send the run destination and others the desired position.
		writer.Write((!GameSession.IsRunningAnySequence) ? ((!this.player.IsDribbling) ? this.player.Physics.CurrentDesiredPosition : this.player.Physics.RunDestination) : this.player.Physics.Position);
		writer.Write(this.player.FacingDirectionReal);
		writer.Write(this.player.Physics.CurrentPlayerHeight);
		writer.Write(this.player.IsSliding);
		this.lastPosition = this.player.Physics.Position;
        this.lastDestination = ((!this.player.IsDribbling) ? this.player.Physics.CurrentDesiredPosition : this.player.Physics.RunDestination);
        return true;
	}

	public bool Deserialize(NetworkReader reader)
	{
		this.state = (MPPlayer.EState)reader.ReadByte();
		if (this.state == MPPlayer.EState.Controlled)
		{
			this.lastState = this.state;
			if (GameSession.IsMPSequenceTeamSyncable(this.player))
			{
				this.player.PlayerAI.enabled = false;
				return this.DeserializeControlled(reader);
			}
			// The controlled block is still consumed so the next record in the same team packet
			// starts at the right byte.
			this.EmptyRead(reader);
			return true;
		}
		else if (this.lastState == MPPlayer.EState.Controlled && GameSession.IsMPSequenceTeamSyncable(this.player))
		{
			this.player.PlayerAI.enabled = true;
		}
		this.lastState = this.state;
		return true;
	}

	private void EmptyRead(NetworkReader reader)
	{
		// Must match SerializeControlled: four Vector2 values, one float, one bool.
		reader.ReadVector2();
		reader.ReadVector2();
		reader.ReadVector2();
		reader.ReadVector2();
		reader.ReadSingle();
		reader.ReadBoolean();
	}

	private bool DeserializeControlled(NetworkReader reader)
	{
		this.lastPosition = reader.ReadVector2();
		this.lastVelocity = reader.ReadVector2();
		this.lastDestination = reader.ReadVector2();
		this.lastFacing = reader.ReadVector2();
		this.player.Physics.SetPlayerHeight(reader.ReadSingle(), 0f);
		this.player.SetSliding(reader.ReadBoolean());
		return true;
	}

	public void OnSequenceDeactived()
	{
		// For sequence-controlled players the target resets to where they stand, so MPPlayerAI
		// does not pull them back toward an older network position.
		if (GameSession.SequenceOverseer.ActiveSequence.GetIsPlayerControlled(this.player))
		{
            this.lastPosition = this.player.Physics.Position;
        }
	}

	[Flags]
	private enum ESendFlag
	{
		None = 0,
		Position = 1,
		Destination = 2,
		Velocity = 4,
		Facing = 8,
		Height = 16,
		Sliding = 32
	}

	public enum EState
	{
		None = 0,
		Controlled
	}
}
