/*
 * Team-level AI that reacts to ball events. It tracks whether the team is on offense, moves field
 * players to formation cells as the ball changes cell, and marks opponents who receive a pass. It
 * also detects passes the receiver has missed. Update refreshes the closest player every frame and
 * the best-positioned defender every half second while defending. The possession subscription
 * lives from Start to OnDestroy, while the position and pass subscriptions follow OnEnable and
 * OnDisable. Other code can hook OnPassReceiverMissed and OnPrePossessionChangedClear.
 */
using System;
using UnityEngine;



[RequireComponent(typeof(Team))]
public class TeamAI : MonoBehaviour
{
    public static Action<Player> OnPassReceiverMissed;
    public static Action<Player, Team> OnPrePossessionChangedClear = null;

    private Team m_team;
    private float m_bestDefenseUpdateFreq = 0.5f;
    /// <summary>
    /// Starting at the update frequency makes the first defending frame recompute the best defender
    /// immediately.
    /// </summary>
    private float m_bestDefenseUpdateTimer = 0.5f;

    private void Awake()
    {
        m_team = gameObject.GetComponent<Team>();
    }

    private void Start()
    {
        Ball.EventBallPossessionChanged += OnBallPossessionChanged;
    }

    private void OnEnable()
    {
        Ball.EventBallPositionChanged += OnBallPositionChanged;
        Ball.EventBallPassed += OnBallPassed;
        Ball.EventBallPassedHigh += OnBallPassedHigh;

        if (Ball.HasInstance)
        {
            DetermineIsOffense(Ball.Instance.PlayerInPossession);
        }
    }

    private void OnDisable()
    {
        m_team.ClearAll();

        Ball.EventBallPassed -= OnBallPassed;

        if (Ball.HasInstance)
        {
            Ball.EventBallPositionChanged -= OnBallPositionChanged;
            Ball.EventBallPassedHigh -= OnBallPassedHigh;
        }
    }

    private void OnDestroy()
    {
        Ball.EventBallPossessionChanged -= OnBallPossessionChanged;
    }

    private void Update()
    {
        if (m_team == null || m_team.FieldPlayers == null || m_team.FieldPlayers.Count == 0 || m_team.DisableUpdate)
        {
            return;
        }

        Player playerInPossession = Ball.Instance.PlayerInPossession;
        // The defense timer only advances when IsDefense is true and the team is not on offense
        // holding the ball.
        if (m_team.IsOffense && playerInPossession != null)
        {
        }
        else if (m_team.IsDefense)
        {
            m_bestDefenseUpdateTimer += Time.deltaTime;
            if (m_bestDefenseUpdateTimer >= m_bestDefenseUpdateFreq)
            {
                m_team.DetermineBestPositionedDefender();
                m_bestDefenseUpdateTimer = 0f;
            }
        }

        m_team.DetermineClosestPlayer();

        // Here to clear passed ball if it's missed by receiver.
        CheckReceiverMissedPass();
    }

    private void CheckReceiverMissedPass()
    {
        if (m_team.Receiver != null)
        {
            float prevDist = (Ball.Instance.PrevPosition - m_team.Receiver.Physics.Position).sqrMagnitude;
            float currDist = (Ball.Instance.Position - m_team.Receiver.Physics.Position).sqrMagnitude;
            // The ball counts as clear of the receiver beyond half the collider size. Example: a
            // collider size of 1.0 gives a 0.5 distance, compared as 0.25 squared.
            bool ballOutspaced = currDist > Mathf.Pow(m_team.Receiver.PlayerColliderSize * 0.5f, 2);

            // Ball is getting further away and it's pass to the receiver.
            if (currDist > prevDist && ballOutspaced && (Time.time - PlayerController.Instance.InputTimer.KickTimeStamp) > 0.3f || Ball.Instance.IsStill3D)
            {
                // Clear receiver.
                Player missedReceiver = m_team.Receiver;

                if (OnPassReceiverMissed != null)
                {
                    OnPassReceiverMissed(missedReceiver);
                }

                // The team's pass state is cleared and the team leaves offense before possession
                // is dropped, but only if the missed receiver actually holds the ball.
                m_team.ResetPlayerStates();
                m_team.ClearReceivers();
                m_team.ClearOneTwo();
                m_team.SetIsOffense(false);

                if (Ball.Instance.PlayerInPossession == missedReceiver)
                {
                    Ball.Instance.AssignPlayerInPossession(null);
                }

                if (missedReceiver.IsPCPlayer)
                {
                    PlayerController.Instance.EnableSelectOnNeutralTap();
                }

                // Release defender if computer has been targetted.
                if (TeamManager.HasInstance)
                {
                    Team playerTeam = TeamManager.Instance.PlayerControlledTeam;
                    // A user-controlled defender pressuring this receiver is released, along with
                    // the team's defender references.
                    if (missedReceiver == playerTeam.DefenderPressureTarget)
                    {
                        PlayerController.Instance.ReleaseControls(false);
                        playerTeam.Defender = null;
                        playerTeam.DefenderPressureTarget = null;
                    }
                }
            }
        }
    }

    private void OnBallPositionChanged(Vector3 ballPosition, Cell ballCell)
    {
        if (m_team == null || m_team.FieldPlayers == null || m_team.FieldPlayers.Count == 0 || m_team.DisableUpdate)
        {
            return;
        }

        if (m_team.IsOffense)
        {
            m_team.UpdateOffsideLine();
        }

        // Formation positions are recomputed on every ball position event, after the offside line
        // has been updated for an attacking team.
        UpdatePlayersDesiredPosition(ballCell);
    }

    public void UpdatePlayersDesiredPosition(Cell ballCell)
    {
        if (m_team == null || m_team.FieldPlayers == null)
        {
            return;
        }

        int ballCellId = PitchPositionHelper.GetBallCellId(ballCell);
        Player playerInPossession = Ball.Instance.PlayerInPossession;

        bool isMultiplayer = GameMode.mode == GameMode.EMode.Multiplayer;

        foreach (Player player in m_team.FieldPlayers)
        {
            // In multiplayer, outside sequences, players whose AI component is disabled keep their
            // positions.
            if (!GameSession.IsRunningAnySequence && isMultiplayer && !player.PlayerAI.enabled)
            {
                continue;
            }

            if (player.IsDefending)
            {
                continue;
            }

            Cell cell = m_team.GetPlayerCell(ballCellId, (int)player.PitchIndex);

            // The ball holder, the pass receiver and the one-two passer keep their current desired
            // positions, but every processed player still gets its AI zone updated from the
            // formation cell.
            if (player != playerInPossession && player != m_team.Receiver && player != m_team.OneTwoPasser)
            {
                player.Physics.SetDesiredPosition(cell);
            }
            player.PlayerAI.UpdateAIZonePosition((Vector2)PitchPositionHelper.GetPlayerCellPosition(cell, player.IsOnLeftSide));
        }
    }

    private void OnBallPossessionChanged(Player playerInPossession, Player previousPlayerInPossession)
    {
        if (m_team == null || m_team.FieldPlayers == null || m_team.FieldPlayers.Count == 0)
        {
            return;
        }

        DetermineIsOffense(playerInPossession);

        if (!GameSession.IsRunningAnySequence)
        {
            // During a sequence, possession changes do not reposition players.
            UpdatePlayersDesiredPosition(Ball.Instance.BallCell);
        }

        if (playerInPossession != null)
        {
            if (OnPrePossessionChangedClear != null)
            {
                // Listeners run before this team's receiver and one-two state is cleared.
                OnPrePossessionChangedClear(playerInPossession, m_team);
            }

            // Clear previous receiver data.
            if (playerInPossession.Team == m_team)
            {
                m_team.SetReceiver(null);
            }
            else
            {
                m_team.ClearReceivers();
            }

            if (playerInPossession.Team != m_team)
            {
                m_team.ClearOneTwo();
                // Losing the ball sets the timer to the update frequency, so the next Update
                // recomputes the best defender at once.
                m_bestDefenseUpdateTimer = m_bestDefenseUpdateFreq;
            }
            else if (!playerInPossession.IsPCPlayer && !GameSession.IsRunningAnySequence)
            {
                // AI players of this team who gain the ball outside a sequence make their on-ball
                // decision immediately.
                playerInPossession.PlayerAI.OnGotBallDecision();
            }
        }
    }

    private void UpdateBallPassedDefender(Player opponentReceiver, bool isHighPass)
    {
        // The defender is chosen by distance to where the receiver is heading, not to where they
        // stand.
        Player closestPlayer = m_team.FindClosestPlayer(opponentReceiver.Physics.CurrentDesiredPosition);
        if (closestPlayer == null)
        {
            return;
        }

        closestPlayer.SetDefending(opponentReceiver);
    }

    private void OnBallPassed(Player passer, Player receiver, Vector2? point)
    {
        // Only passes to a user-controlled opponent get an assigned defender.
        if (receiver == null || receiver.Team == m_team || !receiver.IsPCPlayer)
        {
            return;
        }

        UpdateBallPassedDefender(receiver, false);
    }

    private void OnBallPassedHigh(Player receiver)
    {
        if (receiver == null || receiver.Team == m_team)
        {
            return;
        }

        if (receiver.IsPCPlayer)
        {
            UpdateBallPassedDefender(receiver, true);
        }
        else
        {
            GameSettings.Settings settings = GameSettings.Current;

            // The goal the receiver's side attacks, used for the distance and area checks of the
            // header decision.
            Goal goal = receiver.IsOnLeftSide ? GameGlobals.Pitch.RightGoal : GameGlobals.Pitch.LeftGoal;
            Team oppTeam = TeamManager.Instance.GetOpposingTeam(receiver.Team);
            Player nearbyOpponent = null;

            bool inPenaltyArea = goal.PenaltyArea.Contains(receiver.Physics.Position);

            // Length in meters to goal
            float length = (goal.GoalLineCenterPoint - receiver.Physics.Position).magnitude;

            // Auto take shot if in penalty area.
            bool shoot = inPenaltyArea;
            // Outside the penalty area, a header shot is forced within 12 m or while the opposing
            // keeper is diving. Between 12 and 24 m it happens with a 70 percent chance.
            if (!shoot && !inPenaltyArea)
            {
                CollisionChecker.Instance.CheckOpponentsInVicinity(receiver, Player.ThreatDistance, out nearbyOpponent);
                if (length <= 12 || (oppTeam.GoalKeeper != null && oppTeam.GoalKeeper.IsDiving))
                {
                    shoot = true;
                }
                else if (length <= 24 && UnityEngine.Random.Range(0f, 1f) < 0.7f)
                {
                    shoot = true;
                }
            }

            Vector2 shootTarget;
            // The shot is only taken if a target exists within three times the max shoot force.
            // Otherwise a pass is searched for and headed only when the target is within
            // maxHeadingDistance.
            if (shoot && receiver.ShotOnGoalPossible(Ball.Instance.Position, !receiver.IsOnLeftSide, out shootTarget, settings.maxShootForce * 3))
            {
                receiver.PlayerAI.AttemptShot(shootTarget, false, inPenaltyArea, true, Ball.EShotForce.None);
            }
            else
            {
                Player passTarget;
                if (m_team.FindPass(receiver, false, out passTarget, length <= 20, 1))
                {
                    if ((passTarget.Physics.Position - receiver.Physics.Position).sqrMagnitude <= Mathf.Pow(settings.maxHeadingDistance, 2))
                    {
                        receiver.RequestHeadingPass(passTarget);
                    }
                }
            }
        }
    }

    public void DetermineIsOffense(Player playerInPossession)
    {
        if (m_team == null || m_team.FieldPlayers == null || m_team.FieldPlayers.Count == 0)
        {
            return;
        }

        // Offense means the holder belongs to this team, so a loose ball (null) sets the team off
        // offense.
        m_team.SetIsOffense(playerInPossession != null && playerInPossession.Team == m_team);
    }
}
