/*
 * Mirrors one goalkeeper between the peers as a GoalieSync message. On the local side, the
 * keeper's update hook sends position, direction, height and the last animation reliably, spaced
 * by a 0.025-second timer, but not while a sequence outside a fixed list runs. On the remote side,
 * the hook pins the keeper where it stands, Deserialize writes the received values into its
 * physics, and an animation override plays the received animation.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class MPGoalKeeper : INetworkMessage
{
    /// <summary>
    /// Each flag has its own bit, so flags combine: Position | Height is 5.
    /// </summary>
    [Flags]
    private enum ESendFlag
    {
        None        = 0,
        Position    = 1 << 0,
        Direction   = 1 << 1,
        Height      = 1 << 2,
        Animation   = 1 << 3,
    }

    public short type
    {
        get { return (short)MPGame.EPacketType.GoalieSync; }
        set { throw new UnityException("Can't alter message type!"); }
    }

    private GoalKeeperAI goalKeeper;
    private bool isLocal;

    /// <summary>
    /// Time left until the next send. It rises by 0.025 after each send and falls by the frame time
    /// otherwise.
    /// </summary>
    private float waitTime;

    private UIPlayer.EAnimation lastAnimation;

    public MPGoalKeeper(GoalKeeperAI goalKeeper, bool isLocal)
    {
        this.isLocal = isLocal;
        this.goalKeeper = goalKeeper;
        // The hook moves with ChangeKeeper and is otherwise removed only in the finalizer, so the
        // keeper still calls UpdateHook until this object is collected.
        this.goalKeeper.OnUpdateHook += UpdateHook;
        if (!isLocal)
        {
            this.goalKeeper.GoalKeeperUI.enabled = false;
        }
    }

    ~MPGoalKeeper()
    {
        if (goalKeeper != null)
        {
            goalKeeper.OnUpdateHook -= UpdateHook;
        }
    }

    /// <summary>
    /// Moves the UpdateHook subscription from the previous keeper to the new one.
    /// </summary>
    public void ChangeKeeper(GoalKeeperAI goalKeeper)
    {
        if (this.goalKeeper != null)
        {
            this.goalKeeper.OnUpdateHook -= UpdateHook;
        }
        this.goalKeeper = goalKeeper;
        if (goalKeeper != null)
        {
            goalKeeper.OnUpdateHook += UpdateHook;
        }
    }

    public bool IsControllingKeeper(GoalKeeperAI goalKeeper)
    {
        return goalKeeper == this.goalKeeper;
    }

    /// <summary>
    /// A remote keeper is held at its current position on each update, and the hook returns true.
    /// For the local keeper, time counts only while sending is allowed. With 0.016-second frames, a
    /// send at 0 leaves 0.025, then 0.009, then -0.007, and the next send leaves 0.018.
    /// </summary>
    private bool UpdateHook()
    {
        if (!isLocal)
        {
            goalKeeper.Physics.SetDesiredPosition(goalKeeper.Physics.Position, true);
            goalKeeper.Physics.RunTowardsDesiredPosition(1);
            return true;
        }

        if (GameSession.IsRunningAnySequence && !GameSession.IsRunningSequence(ESequenceType.GKPossessionSequence, ESequenceType.GoalKick, ESequenceType.Goal, ESequenceType.GoalCelebration,
            ESequenceType.CornerKick, ESequenceType.FreeKick, ESequenceType.ThrowIn, ESequenceType.Card, ESequenceType.Offside, ESequenceType.PenaltyShot,
            ESequenceType.PenaltyShootout))
        {
            return false;
        }

        if (waitTime <= 0)
        {
            MPClient.Send(this, DeliveryIntent.RELIABLE);
            waitTime += 0.025f;
        }
        else
        {
            waitTime -= Time.deltaTime;
        }

        return false;
    }

    public bool Serialize(NetworkWriter writer)
    {
        Vector2 position = goalKeeper.Physics.Position;
        Vector2 direction = goalKeeper.Physics.Direction;
        float height = goalKeeper.Physics.CurrentPlayerHeight;
        UIPlayer.EAnimation animation = goalKeeper.Player.PlayerUI.LastAnimation;

        writer.Write(position);
        writer.Write(direction);
        writer.Write(height);
        writer.Write((byte)animation);
        return true;
    }

    /// <summary>
    /// Reads the fields in the order Serialize writes them: position, direction, height, then the
    /// animation byte.
    /// </summary>
    public bool Deserialize(NetworkReader reader)
    {
        goalKeeper.Physics.SetPosition(reader.ReadVector2());
        goalKeeper.Physics.UpdateFacingDirection(reader.ReadVector2(), true);
        goalKeeper.Physics.SetPlayerHeight(reader.ReadSingle(), goalKeeper.DiveRadius);

        lastAnimation = (UIPlayer.EAnimation)reader.ReadByte();

        // IsAnimationOfIntrest returns true for every value, so the override is always installed.
        if (IsAnimationOfIntrest(lastAnimation))
        {
            goalKeeper.Player.PlayerUI.EventAnimationOverride = OnOverridePlayerAnimation;
        }
        else
        {
            goalKeeper.Player.PlayerUI.EventAnimationOverride = null;
        }

        return true;
    }

    private bool OnOverridePlayerAnimation(UIPlayer.EDirection direction, UIPlayer player, out UIPlayer.EAnimation animation)
    {
        animation = lastAnimation;
        return true;
    }

    private bool IsAnimationOfIntrest(UIPlayer.EAnimation animation)
    {
        return true;
    }

    /// <summary>
    /// Compares the keeper's last displayed animation with the last one received.
    /// </summary>
    public bool HasAnimationChanged()
    {
        return goalKeeper.Player.PlayerUI.LastAnimation != lastAnimation;
    }
}
