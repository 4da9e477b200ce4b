/*
 * Sends discrete ball events between host and client as reliable messages, each a message byte
 * plus at most one value. The host listens to BallOut and forwards outs, close calls and post
 * hits, which the client replays through BallOut's static invokers; shots are forwarded by both
 * sides. A goal by the local player-controlled team, or a goal kick for the other team, is held
 * back: the host disables BallOut, takes ball control and asks the client. The host applies the
 * client's yes-or-no reply in its next Update as the goal, the goal kick, or a bounce back into
 * play. The message field is shared by sending and receiving, so a reply reuses the type just
 * received.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Collections;

///<summary>
/// Responsible for syncing information relative to Out, Corner, GoalKick, and Throw-in.
/// For performance reasons these events are controlled by the host, if a client has it's own method of handling these events we'll know about it right away.
///</summary>
public class MPBallInfo : MonoBehaviour, INetworkMessage
{

    /// <summary>
    /// Client only: set from its own goal or goal-kick verdict and cleared whenever a sequence
    /// starts.
    /// </summary>
    public bool hasAcceptedBallOut { get; private set; }

    private bool isHost;

    /// <summary>
    /// Type of the next outgoing message; Deserialize overwrites it with each received type.
    /// </summary>
    private EMessage message = EMessage.CloseCall;
    private BallOut.EBallOutType outType = BallOut.EBallOutType.CornerKick;

    /// <summary>
    /// Decision the host holds while awaiting the client: the team and scorer, kick position and
    /// area, the goal used for bouncing back, and the ball velocity on leaving, with z taken from
    /// ZVelocity.
    /// </summary>
    private Team overrideTeam;
    private Player overridePlayer;
    private Vector2 overridePosition = Vector2.zero;
    private Goal ballGoalOnLeave;
    private Vector3 ballVelocityOnLeave = Vector3.zero;
    private Rect overrideRect;
    /// <summary>
    /// Set while a goal or goal kick waits for the client; the remote flags hold the client's
    /// verdict, and isClientResponding marks a reply not yet applied.
    /// </summary>
    private bool ballInGoal;
    private bool ballInGoalKick;
    private bool ballRemoteInGoal;
    private bool ballRemoteInGoalKick;
    private bool isClientResponding;
    private bool clientResponse;

    /// <summary>
    /// Subscription is deferred to a coroutine that waits until BallOut exists.
    /// </summary>
    public void Setup(bool isHost)
    {
        this.isHost = isHost;

        StartCoroutine(SetupRoutine());
    }

    private IEnumerator SetupRoutine()
    {
        while (GameGlobals.BallOut == null)
        {
            yield return new WaitForEndOfFrame();
        }

        BallOut ballOut = GameGlobals.BallOut;

        // Only the host subscribes to BallOut's events; the shot and sequence events are
        // subscribed on both sides.
        if (isHost)
        {
            ballOut.EventBallOut += OnBallOut;
            ballOut.EventCloseCall += OnCloseCall;
            ballOut.EventHitPost += OnHitPost;
            ballOut.OnOverrideGoal += OnBallGoal;
            ballOut.OnOverrideGoalKick += OnBallGoalKick;
        }

        Ball.EventBallShot += OnBallShoot;

        SequenceOverseer.OnSequenceActivated += OnSequenceActivated;
    }

    private void OnDestroy()
    {
        if (GameGlobals.BallOut != null)
        {
            BallOut ballOut = GameGlobals.BallOut;
            ballOut.EventBallOut -= OnBallOut;
            ballOut.EventCloseCall -= OnCloseCall;
            ballOut.EventHitPost -= OnHitPost;
            ballOut.OnOverrideGoal -= OnBallGoal;
            ballOut.OnOverrideGoalKick -= OnBallGoalKick;
        }

        Ball.EventBallShot -= OnBallShoot;

        SequenceOverseer.OnSequenceActivated -= OnSequenceActivated;
    }

    public short type
    {
        get { return (short)MPGame.EPacketType.BallInfo; }
        set { throw new UnityException("Can't alter message type!"); }
    }

    /// <summary>
    /// On the client Update only clears state: a ball marked out is unmarked once it is still, and
    /// a ball marked in the goal is unmarked once it is back inside the pitch bounds. The host code
    /// below never runs there.
    /// </summary>
    private void Update()
    {
        if (!isHost)
        {
            if (GameGlobals.BallOut == null) return;

            if (GameGlobals.BallOut.BallIsOut && Ball.Instance.IsStill3D)
            {
                GameGlobals.BallOut.BallIsOut = Ball.Instance.IsOut = false;
            }

            if (GameGlobals.BallOut.BallIsInGoal)
            {
                if (GameGlobals.Pitch.Bounds.Contains(Ball.Instance.Position))
                {
                    GameGlobals.BallOut.BallIsInGoal = false;
                }
            }

            return;
        }

        // BallOut stays off while a decision is pending, so it cannot detect another out in the
        // meantime.
        if (ballInGoal || ballInGoalKick)
        {
            GameGlobals.BallOut.enabled = false;
        }

        // A reply stored by Deserialize is applied here, on the host's next Update.
        if (isClientResponding)
        {
            isClientResponding = false;

            BallOut ballOut = GameGlobals.BallOut;

            //Trigger event to update game
            if (ballRemoteInGoal)
            {
                ballOut.TriggerGoal(overrideTeam, overridePlayer);
            }
            else if (ballRemoteInGoalKick)
            {
                ballOut.TriggerGoalKick(overrideTeam, overridePosition, overrideRect);
            }
            else
            {
                Debug.LogWarning("RETURNED BALL FROM GOAL/GOAL KICK STATE!");

                // Rejected: the ball is pulled inside the pitch toward the center point, and its
                // flat velocity is mirrored about the goal's ReflectNormal with its speed kept.
                // Example: leaving at (3,4) with normal (1,0), the unit direction (0.6,0.8)
                // reflects to (-0.6,0.8), and scaling by 5 gives (-3,4).
                Ball ball = Ball.Instance;

                var ballPosition = ball.Position;

                Rect pitchBounds = GameGlobals.Pitch.Bounds;

                if (!pitchBounds.Contains(ballPosition))
                {
                    ballPosition = MathHelper.CapPointToBounds(pitchBounds, GameGlobals.Pitch.CenterPoint, ballPosition);
                }

                var baseV = (Vector2)ballVelocityOnLeave;
                var newV = Vector2.Reflect(baseV.normalized, ballGoalOnLeave.ReflectNormal);

                ball.SetPosition(ballPosition);
                ball.Velocity = newV * baseV.magnitude;
                ball.ZVelocity = ballVelocityOnLeave.z;
            }

            // Re-enables BallOut and clears the pending and verdict flags, so the next goal or
            // goal kick can be held.
            ResetBallOverrides();
        }
    }

    private void ResetBallOverrides()
    {
        GameGlobals.BallOut.enabled = true;
        ballInGoal = ballInGoalKick = ballRemoteInGoal = ballRemoteInGoalKick = false;
    }

    /// <summary>
    /// Every message starts with the EMessage byte; BallOut adds the out type as a byte, and
    /// BallShoot adds the ball's shotPercentageToTarget.
    /// </summary>
    public bool Serialize(NetworkWriter writer)
    {
        writer.Write((byte)message);
        if (message == EMessage.BallOut)
        {
            writer.Write((byte)outType);
        }
        else if (!isHost && message == EMessage.BallGoal || message == EMessage.BallGoalKick)
        {
            //client responding
            writer.Write(clientResponse);
        }
        else if (message == EMessage.BallShoot)
        {
            writer.Write(Ball.Instance.shotPercentageToTarget);
        }
        return true;

    }

    /// <summary>
    /// Out, close-call and post messages are replayed through BallOut's static invokers, and a shot
    /// value is copied into the ball. For a goal or goal kick, the host receives the client's
    /// verdict and stores it for Update, while the client receives a request to check.
    /// </summary>
    public bool Deserialize(NetworkReader reader)
    {
        message = (EMessage)reader.ReadByte();

        if (message == EMessage.HitPost) BallOut.InvokeHitPost();
        else if (message == EMessage.CloseCall) BallOut.InvokeCloseCall();
        else if (message == EMessage.BallOut) BallOut.InvokeBallOut((BallOut.EBallOutType)reader.ReadByte());
        else if (message == EMessage.BallShoot) Ball.Instance.shotPercentageToTarget = reader.ReadSingle();

        if (message == EMessage.BallGoal || message == EMessage.BallGoalKick)
        {
            if (isHost)
            {
                if (message == EMessage.BallGoal)
                {
                    ballRemoteInGoal = reader.ReadBoolean();
                }
                else
                {
                    ballRemoteInGoalKick = reader.ReadBoolean();
                }
                isClientResponding = true;
            }
            else
            {
                if (message == EMessage.BallGoal)
                {
                    bool hitPost;
                    bool closeCall;
                    bool travellingTowardsGoal;
                    Vector3 newDirection;
                    // The client checks the goal on its own team's side; CheckGoal's result is the
                    // verdict, and an accepted goal also marks BallOut as in goal.
                    var teamGoal = TeamManager.Instance.PlayerControlledTeam.IsLeftSide ? GameGlobals.Pitch.LeftGoal : GameGlobals.Pitch.RightGoal;
                    clientResponse = hasAcceptedBallOut = teamGoal.CheckGoal(Ball.Instance, true, out hitPost, out closeCall, out newDirection, out travellingTowardsGoal);
                    if (clientResponse && message == EMessage.BallGoal)
                    {
                        GameGlobals.BallOut.BallIsInGoal = true;
                    }
                    // The reply is sent with message still set to the type just received, so
                    // Serialize writes the verdict bool after it.
                    MPClient.Send(this, DeliveryIntent.RELIABLE);
                }
                else
                {
                    // For a goal kick the client accepts when the ball lies outside the pitch
                    // bounds.
                    clientResponse = hasAcceptedBallOut = !GameGlobals.Pitch.Bounds.Contains(Ball.Instance.Position);
                    MPClient.Send(this, DeliveryIntent.RELIABLE);
                }
            }
        }
        return true;
    }

    private void OnSequenceActivated(ESequenceType type)
    {
        hasAcceptedBallOut = false;
    }

    private void OnBallOut(BallOut.EBallOutType type)
    {
        message = EMessage.BallOut;
        outType = type;
        MPClient.Send(this, DeliveryIntent.RELIABLE);
    }

    private void OnCloseCall(Player player, bool hitPost)
    {
        message = EMessage.CloseCall;
        MPClient.Send(this, DeliveryIntent.RELIABLE);
    }

    private void OnHitPost(Vector3 newDir)
    {
        message = EMessage.HitPost;
        MPClient.Send(this, DeliveryIntent.RELIABLE);
    }

    /// <summary>
    /// A goal by a team other than the local player-controlled one is triggered at once. Otherwise
    /// the host records the scorer, the ball velocity and the goal opposite the scorer's side, asks
    /// the client and forces ball control here. Repeats are ignored while one goal is pending.
    /// </summary>
    private void OnBallGoal(Team scorerTeam, Player scorerPlayer)
    {
        if (ballInGoal) return;

        if (scorerTeam != TeamManager.Instance.PlayerControlledTeam)
        {
            GameGlobals.BallOut.TriggerGoal(scorerTeam, scorerPlayer);
            return;
        }

        overrideTeam = scorerTeam;
        overridePlayer = scorerPlayer;
        ballInGoal = true;
        ballVelocityOnLeave = Ball.Instance.Velocity;
        ballVelocityOnLeave.z = Ball.Instance.ZVelocity;
        ballGoalOnLeave = scorerTeam.IsLeftSide ? GameGlobals.Pitch.RightGoal : GameGlobals.Pitch.LeftGoal;

        message = EMessage.BallGoal;
        MPClient.Send(this, DeliveryIntent.RELIABLE);
        Ball.Instance.GetComponent<MPBall>().ForceControl();
        if (isHost)
        {
            GameGlobals.BallOut.enabled = false;
        }
    }

    /// <summary>
    /// Mirrors OnBallGoal with the team test reversed: a goal kick for the local player-controlled
    /// team is triggered at once, and one for the other team waits for the client. The bounce-back
    /// goal is the one on the kicking team's side.
    /// </summary>
    private void OnBallGoalKick(Team team, Vector2 position, Rect penaltyArea)
    {
        if (ballInGoalKick) return;

        if (team == TeamManager.Instance.PlayerControlledTeam)
        {
            GameGlobals.BallOut.TriggerGoalKick(team, position, penaltyArea);
            return;
        }

        overrideTeam = team;
        overridePosition = position;
        overrideRect = penaltyArea;
        ballInGoalKick = true;
        ballVelocityOnLeave = Ball.Instance.Velocity;
        ballVelocityOnLeave.z = Ball.Instance.ZVelocity;
        ballGoalOnLeave = team.IsLeftSide ? GameGlobals.Pitch.LeftGoal : GameGlobals.Pitch.RightGoal;

        message = EMessage.BallGoalKick;
        MPClient.Send(this, DeliveryIntent.RELIABLE);
        Ball.Instance.GetComponent<MPBall>().ForceControl();
        if (isHost)
        {
            GameGlobals.BallOut.enabled = false;
        }
    }

    /// <summary>
    /// Sent whenever the ball is shot; the receiver copies shotPercentageToTarget.
    /// </summary>
    private void OnBallShoot(Player shooter, Vector2 from, Vector2 direction, float force)
    {
        message = EMessage.BallShoot;

        MPClient.Send(this, DeliveryIntent.RELIABLE);
    }

    /// <summary>
    /// Sent as a byte, so member order fixes the wire values and must match on both peers.
    /// </summary>
    private enum EMessage
    {
        HitPost,
        CloseCall,
        BallOut,
        BallGoal,
        BallGoalKick,
        BallShoot,
    }

}
