/*
 * Keeps the ball in step between host and client by letting one peer at a time be in control. The
 * controlling peer simulates the ball and sends its state, while the other peer stops local
 * simulation and applies what it receives. Control moves through SetIsInControl in response to
 * possession changes, sequences, ball-outs, goalkeeper bounces and the other peer's reports, and
 * each change resets the send counter so the new owner sends on its next Update. Serialize and
 * Deserialize must agree on field order, and Deserialize ignores incoming state for half a second
 * after this side gains control. Setup must run before the first LateUpdate, which dereferences
 * the ball.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Collections;
using System;

public class MPBall : MonoBehaviourEx, INetworkMessage
{
    /// <summary>
    ///  Has control
    /// </summary>
    public bool isInControl { get; private set; }

    /// <summary>
    /// Fixed packet id for ball sync; assigning it throws.
    /// </summary>
    public short type
    {
        get { return (short)MPGame.EPacketType.BallSync; }
        set { throw new UnityException("Can't alter message type!"); }
    }

    //Stuff
    private Ball ball;
    /// <summary>
    /// Team whose players, when holding the ball in open play, give this side control in
    /// OnPossessionChanged.
    /// </summary>
    private Team localTeam;

    //Used to detect when the local possession has changed
    private Player lastLocalPlayerInPossession;
    /// <summary>
    /// These hold the values last written by Serialize (the holder is also set by Deserialize), so
    /// a change block is sent only when the ball's value moves away from them.
    /// </summary>
    private Player lastLocalLastPassingPlayer;
    private Player lastLocalLastPlayerToTouch;
    //Used to detect when the remote possession has changed
    private Player lastRemotePlayerInPossession;

    //Host/Client
    private bool isHost;
    //Send Count
    private int frameCount;

    //Used to validate for when we need to override remote possession states
    private float lastLocalPossessionChange;
    /// <summary>
    /// Time of the last possession applied from a received message; a local grab within 0.5 s of it
    /// is reverted.
    /// </summary>
    private float lastRemotePossessionChange;
    /// <summary>
    /// Stamped each time control is set to true; Deserialize drops remote state arriving within 0.5
    /// s of it.
    /// </summary>
    private float lastGainControlTime;

    private Rect pitchBounds;

    //Visibility
    private bool clientIsInControl;

    /// <summary>
    /// Only the host subscribes to ball-out events, and only once BallOut exists.
    /// </summary>
    public void Setup(Team team, Ball ball, bool isHost)
    {
        this.isHost = isHost;
        this.ball = ball;
        this.localTeam = team;

        pitchBounds = GameGlobals.Pitch.Bounds;


        RegisterForPossessionUpdate();

        SequenceOverseer.OnSequenceActivated += OnSequenceActivated;
        SequenceOverseer.OnSequenceDeactivated += OnSequenceDeactivated;

        CollisionBehaviour.OnBounceOffPlayer += OnBallBounce;

        if (isHost)
        {
            StartCoroutine(SetupRoutine());
        }
    }

    /// <summary>
    /// Polls once per frame until BallOut exists, since it may appear after Setup runs.
    /// </summary>
    private IEnumerator SetupRoutine()
    {
        while (GameGlobals.BallOut == null)
        {
            yield return new WaitForEndOfFrame();
        }
        GameGlobals.BallOut.EventBallOut += OnBallOut;
    }

    private void RegisterForPossessionUpdate()
    {
        Ball.EventBallPossessionChanged += OnPossessionChanged;
    }
    private void UnregisterForPossessionUpdate()
    {
        Ball.EventBallPossessionChanged -= OnPossessionChanged;
    }

    private void OnDestroy()
    {
        UnregisterForPossessionUpdate();
        SequenceOverseer.OnSequenceActivated -= OnSequenceActivated;
        SequenceOverseer.OnSequenceDeactivated -= OnSequenceDeactivated;
        GameGlobals.BallOut.EventBallOut -= OnBallOut;
        CollisionBehaviour.OnBounceOffPlayer -= OnBallBounce;
    }

    /// <summary>
    /// Counts frames between sends. A host without control never sends, while a client always
    /// sends, if only its control flag. Example: while in control, Send sets frameCount to 1, so
    /// the next Update decrements it to 0 and the one after sends, giving every second frame; a
    /// client without control gets 10, so it sends every eleventh frame.
    /// </summary>
    private void Update()
    {
        if (!GameSession.Exists()) return;

        if (!isInControl && isHost) return;

        if (frameCount <= 0)
        {
            Send(true);
        }
        else
        {
            frameCount--;
        }
    }

    /// <summary>
    /// A hidden ball is shown again unless a throw-in sequence runs or a goalkeeper holds it.
    /// Without control, the ball is advanced through ExternalUpdate from received state. The host
    /// takes control back when the client does not claim it, and gives it up when the client claims
    /// control while the ball's holder has IsPCPlayer false.
    /// </summary>
    private void LateUpdate()
    {
        if (!ball.IsGraphicsVisible() && !GameSession.IsRunningSequence(ESequenceType.ThrowIn))
        {
            if (ball.PlayerInPossession == null || !ball.PlayerInPossession.IsGoalKeeper)
            {
                ball.ShowGraphics(true);
            }
        }

        if (!isInControl)
        {
            ball.ExternalUpdate(true);

            if (isHost && !clientIsInControl)
            {
                SetIsInControl(true);
            }
        }
        else
        {
            if (isInControl && isHost && clientIsInControl)
            {
                if (ball.PlayerInPossession != null)
                {
                    if (!ball.PlayerInPossession.IsPCPlayer || (ball.PlayerInPossession == null && (ball.LastPlayerInPossession != null && !ball.LastPlayerInPossession.IsPCPlayer)))
                    {
                        SetIsInControl(false);
                    }
                }
            }
        }

        // On the client BallOut is switched off every frame, so out-of-play detection stays with
        // the host.
        if (!isHost && GameGlobals.BallOut != null)
        {
            GameGlobals.BallOut.enabled = false;
        }
    }

    private void Send(bool fromUpdate = false)
    {
        MPClient.Send(this, DeliveryIntent.UNRELIABLE);
        // Both peers wait one frame while in control; a client without control waits ten.
        frameCount = (!isHost && !isInControl) ? 10 : 1;
    }

    /// <summary>
    /// Layout: a client-only control flag; then, when in control, visibility, position, height,
    /// flat velocity, z velocity, and three change blocks for holder, last toucher and last passer.
    /// A host without control logs an error and returns false.
    /// </summary>
    public bool Serialize(NetworkWriter writer)
    {
        if (!isInControl && isHost)
        {
            Debug.LogError("HOST SHOULDN'T SEND WHEN WE AREN'T IN CONTROL!");
            return false;
        }

        if (!isHost)
        {
            writer.Write(isInControl);
        }

        // A client without control sends only the flag.
        if (!isInControl)
        {
            return true;
        }

        // < Ball Info > 
        writer.Write(ball.IsGraphicsVisible());
        // The position is projected one frame ahead: at velocity (10,0) and deltaTime 0.02 the
        // sent position is 0.2 further along x.
        writer.Write(ball.Position + ball.Velocity * Time.deltaTime);
        writer.Write(ball.Height);
        writer.Write(ball.Velocity);
        writer.Write(ball.ZVelocity);

        // A change is flagged when the value is now a player with IsPCPlayer set that differs from
        // the last sent one, or has become null after being non-null; a move to a player without
        // IsPCPlayer is not flagged.
        var possessionChanged = ball.PlayerInPossession != null && ball.PlayerInPossession.IsPCPlayer && ball.PlayerInPossession != lastLocalPlayerInPossession ||
                 ball.PlayerInPossession == null && lastLocalPlayerInPossession != null;

        var lastToTouchChanged = ball.LastPlayerToTouch != null && ball.LastPlayerToTouch.IsPCPlayer && ball.LastPlayerToTouch != lastLocalLastPlayerToTouch ||
                 ball.LastPlayerToTouch == null && lastLocalLastPlayerToTouch != null;

        var lastPassingChanged = ball.LastPassingPlayer != null && ball.LastPassingPlayer.IsPCPlayer && ball.LastPassingPlayer != lastLocalLastPassingPlayer ||
                 ball.LastPassingPlayer == null && lastLocalLastPassingPlayer != null;

        // Each block is a changed flag, then a has-player flag, then the player's realId;
        // ReadPlayerInfo reads the same shape.
        writer.Write(possessionChanged);
        if (possessionChanged)
        {
            var hasPlayer = ball.PlayerInPossession != null;
            writer.Write(hasPlayer);
            if (hasPlayer)
            {
                writer.Write(ball.PlayerInPossession.Info.realId);
            }
        }
        writer.Write(lastToTouchChanged);
        if (lastToTouchChanged)
        {
            var hasPlayer = ball.LastPlayerToTouch != null;
            writer.Write(hasPlayer);
            if (hasPlayer)
            {
                writer.Write(ball.LastPlayerToTouch.Info.realId);
            }
        }
        writer.Write(lastPassingChanged);
        if (lastPassingChanged)
        {
            var hasPlayer = ball.LastPassingPlayer != null;
            writer.Write(hasPlayer);
            if (hasPlayer)
            {
                writer.Write(ball.LastPassingPlayer.Info.realId);
            }
        }

        //Set local
        lastLocalPlayerInPossession = ball.PlayerInPossession;
        lastLocalLastPlayerToTouch = ball.LastPlayerToTouch;
        lastLocalLastPassingPlayer = ball.LastPassingPlayer;

        return true;
    }

    /// <summary>
    /// The host first reads the client's control flag, and when the client is not in control the
    /// message ends there. Otherwise this side gives up control and applies the sender's state. If
    /// it gained control less than 0.5 s ago, the message is ignored, so late packets from the old
    /// owner cannot take control back.
    /// </summary>
    public bool Deserialize(NetworkReader reader)
    {
        if (isHost)
        {
            clientIsInControl = reader.ReadBoolean();
            if (!clientIsInControl) return true;
        }

        //Reject message
        if (isInControl && lastGainControlTime > Time.realtimeSinceStartup - 0.5f)
        {
            return true;
        }

        // < Ball Info > 
        if (isInControl)
        {
            SetIsInControl(false);
        }

        // Reads must follow Serialize's order: visibility, position, height, flat velocity, then z
        // velocity.
        ball.ShowGraphics(reader.ReadBoolean());
        ball.SetPosition(reader.ReadVector2());
        ball.Height = reader.ReadSingle();

        Vector2 flatVelocity = reader.ReadVector2();
        ball.SetVelocity3D(new Vector3(flatVelocity.x, flatVelocity.y, reader.ReadSingle()));

        //Possession
        ReadPlayerInfo(reader, (player) =>
        {
            // Both sides now know this holder, so a later local change away from it is one to send.
            lastLocalPlayerInPossession = player;
            if (player != null)
            {
                // Only a different holder is reassigned, and its time is recorded so
                // OnPossessionChanged rejects a local grab for the next 0.5 s.
                if (ball.PlayerInPossession != player)
                {
                    AssignPossession(player, true);
                    lastRemotePossessionChange = Time.realtimeSinceStartup;
                }
            }
            else
            {
                AssignPossession(null, true);
            }
        });

        //Last to Touch
        ReadPlayerInfo(reader, (player) => ball.LastPlayerToTouch = player);

        //Last Passing
        ReadPlayerInfo(reader, (player) => ball.LastPassingPlayer = player);

        return true;
    }

    /// <summary>
    /// Reads one change block. A false changed flag calls nothing, and a false has-player flag
    /// passes null. An id is looked up only in the opponent-controlled team; one not found there is
    /// logged, the callback is skipped and the value stays as it was.
    /// </summary>
    private void ReadPlayerInfo(NetworkReader reader, Action<Player> onChange)
    {
        if (reader.ReadBoolean())
        {
            if (reader.ReadBoolean())
            {
                var infoId = reader.ReadInt32();

                var player = TeamManager.Instance.OpponentControlledTeam.FindPlayerByRealId(infoId);
                if (player != null)
                {
                    onChange(player);
                }
                else
                {
                    Debug.LogError("MPBall::Deserialize => Failed to get player from id: " + infoId);
                }
            }
            else
            {
                onChange(null);
            }
        }
    }

    /// <summary>
    /// Takes control and sends at once instead of waiting for Update.
    /// </summary>
    public void ForceControl()
    {
        SetIsInControl(true);
        Send();
    }

    /// <summary>
    /// The possession event is detached around the assignment, so a remote-driven change does not
    /// reach OnPossessionChanged and move control or send. The holder is kept as the state restored
    /// when a local grab is reverted.
    /// </summary>
    private void AssignPossession(Player player, bool fromRemote)
    {
        UnregisterForPossessionUpdate();

        ball.AssignPlayerInPossession(player);

        lastRemotePlayerInPossession = player;

        RegisterForPossessionUpdate();
    }

    /// <summary>
    /// When a sequence starts the host takes control and the client releases it; the host sends at
    /// once only if its control actually changed.
    /// </summary>
    private void OnSequenceActivated(ESequenceType type)
    {
        var prev = isInControl;
        SetIsInControl(isHost);
        if (isHost && prev != isInControl)
        {
            Send();
        }
    }
    /// <summary>
    /// At the end of a sequence the side in control sends its state immediately.
    /// </summary>
    private void OnSequenceDeactivated(ESequenceType type)
    {
        if (isInControl)
        {
            Send();
        }
    }

    /// <summary>
    /// During a sequence other than a penalty shootout, control follows the sequence's team in
    /// control. This side takes control if that team is player controlled, but sends at once only
    /// while nobody holds the ball; a null team leaves everything as it is. In open play this side
    /// has control when a localTeam player holds the ball, or when it already had control and the
    /// ball is loose.
    /// </summary>
    private void OnPossessionChanged(Player playerInPossession, Player previousPlayerInPossession)
    {
        if (GameSession.IsRunningAnySequence && !GameSession.IsInPenaltyShootout)
        {
            var team = GameSession.SequenceOverseer.ActiveSequence.GetTeamInControl();
            if (team == null)
            {
                return;
            }
            SetIsInControl(team.IsPlayerControlled);
            if (isInControl)
            {
                var allowSend = playerInPossession == null;

                if (allowSend)
                {
                    Send();
                }
            }

        }
        else
        {
            //Part of our team has possession or we're no longer in control
            var hasControl = (playerInPossession != null && playerInPossession.Team == localTeam) || (isInControl && playerInPossession == null);
            if (hasControl == isInControl)
            {
                return;
            }

            //Progress our net update and act as if nothing happened when necessary stuffs are occuring
            if (hasControl && lastRemotePossessionChange > Time.realtimeSinceStartup - 0.5f)
            {
                StartCoroutine(InvalidateLocalPlayerInPossessionRoutine());
                return;
            }

            SetIsInControl(hasControl);

            lastLocalPossessionChange = Time.realtimeSinceStartup;

            // A host losing control does not send, since Serialize refuses to write for it; a
            // client reports both gaining and losing control.
            if (hasControl || !isHost)
            {
                Send();
            }
        }
    }

    /// <summary>
    /// Waits until the end of the frame, so possession is not reassigned inside the event that
    /// reported the change.
    /// </summary>
    private IEnumerator InvalidateLocalPlayerInPossessionRoutine()
    {
        yield return new WaitForEndOfFrame();
        AssignPossession(lastRemotePlayerInPossession, false);
    }

    /// <summary>
    /// Only the host reacts: it takes control and sends immediately.
    /// </summary>
    private void OnBallOut(BallOut.EBallOutType type)
    {
        if (!isHost) return;

        SetIsInControl(true);

        Send();
    }

    /// <summary>
    /// Handles only goalkeeper bounces. The ball is bounced off the keeper using the reflect normal
    /// of the goal on the keeper's side, then this side takes control and sends the result.
    /// </summary>
    private void OnBallBounce(Player player, bool isGK)
    {
        if (!isGK) return;

        Debug.LogWarning("BOUNCED OF PLAYER: " + player);

        ball.BounceOffPlayer(player, 1f, true, player.IsOnLeftSide ? GameGlobals.Pitch.LeftGoal.ReflectNormal : GameGlobals.Pitch.RightGoal.ReflectNormal);

        SetIsInControl(true);

        Send();
    }

    /// <summary>
    /// Each call zeroes frameCount so the next Update sends, and sets DisableUpdate to stop local
    /// simulation while the other peer drives the ball. Gaining control, even when already held,
    /// restarts the 0.5 s window in Deserialize.
    /// </summary>
    private void SetIsInControl(bool inControl)
    {
        frameCount = 0;
        isInControl = inControl;
        ball.DisableUpdate = !isInControl;

        if (inControl)
        {
            lastGainControlTime = Time.realtimeSinceStartup;
        }
    }
}
