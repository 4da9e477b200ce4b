using UnityEngine;

/// <summary>
/// Corner kick: the ball is put on the corner, the defenders are kept away from it, the taker
/// walks up behind the ball and CornerKickAI crosses it into the box (a human taps the target).
/// Play resumes once the taker no longer holds the ball.
/// </summary>
public class CornerKickSequence : PostponableSequence
{
    private enum EState
    {
        WaitForPositions,
        WaitForShooter,
        WaitForPlayer,
        WaitForBall,
        Done
    }

    public float m_freeAreaSize = 9.0f;

    private TeamAndPositionParams m_params;
    private Player m_player;
    private CornerKickAI m_eventAI;
    private EState m_state = EState.WaitForPositions;

    public override Team GetTeamInControl()
    {
        if (m_player == null)
        {
            return null;
        }
        return m_player.Team;
    }

    public override void Activate(bool wasReactivated, SequenceParams data)
    {
        m_postponable = true;

        m_params = data as TeamAndPositionParams;

        Team defendingTeam = TeamManager.Instance.GetOpposingTeam(m_params.Team);

        Ball.Instance.ReleaseBall();
        Ball.Instance.SetPosition(m_params.Position, true);

        m_state = EState.WaitForPositions;

        DeactivateControl();
        // Goal checks stay off so that placing the ball on the corner raises no event.
        GameGlobals.BallOut.TurnChecksOnOff(false, true, true);
        GameSession.IsGamePaused = true;

        m_params.Team.SetReceiver(null, null, null, false);
        defendingTeam.SetReceiver(null, null, null, false);

        // The kicking team attacks (the ball is loose, so neither team holds it yet).
        m_params.Team.SetIsOffense(true);
        m_params.Team.GetComponent<TeamAI>().UpdatePlayersDesiredPosition(Ball.Instance.BallCell);
        defendingTeam.GetComponent<TeamAI>().UpdatePlayersDesiredPosition(Ball.Instance.BallCell);

        // The defenders keep their distance from the corner.
        defendingTeam.SetForbiddenArea(new Rect(m_params.Position.x - m_freeAreaSize, m_params.Position.y - m_freeAreaSize, m_freeAreaSize * 2.0f, m_freeAreaSize * 2.0f));

        m_player = m_params.Team.FindClosestPlayer(m_params.Position, false, null, true, false);
        m_eventAI = m_player.gameObject.AddComponent<CornerKickAI>();
        controlledPlayers.Add(m_player);

        // The taker stands one radius behind the ball, on the side away from the pitch centre.
        Vector2 awayFromPitch = (m_params.Position - GameGlobals.Pitch.CenterPoint).normalized;
        m_eventAI.Setup(m_player, m_params.Position + awayFromPitch * m_player.Physics.Radius);
    }

    public override void Deactivate()
    {
        Destroy(m_eventAI);
        m_eventAI = null;

        if (TeamManager.HasInstance)
        {
            TeamManager.Instance.GetOpposingTeam(m_params.Team).SetForbiddenArea(null);
        }

        if (PlayerController.HasInstance)
        {
            PlayerController.Instance.enabled = true;
        }

        if (CollisionChecker.HasInstance)
        {
            CollisionChecker.Instance.enabled = true;
        }

        if (GameGlobals.BallOut != null)
        {
            GameGlobals.BallOut.TurnChecksOnOff(true, true, true);
        }

        controlledPlayers.Clear();
        GameSession.IsGamePaused = false;
    }

    public override bool Run()
    {
        if (!TeamManager.HasInstance)
        {
            return true;
        }

        switch (m_state)
        {
            case EState.WaitForPositions:
                // The taker is held where his AI walks him, so he counts as in position.
                m_player.Physics.SetDesiredPosition(m_player.Physics.CollisionPoint, true);
                if (!m_eventAI.Run() && HasPlayersReachedPositions(false))
                {
                    OnPositionsReached();
                }
                break;

            case EState.WaitForShooter:
                if (!m_eventAI.Run())
                {
                    OnShooterInPosition();
                }
                break;

            case EState.WaitForPlayer:
                if (OnWaitingForReady != null && OnWaitingForReady(0))
                {
                    return true;
                }

                if (!m_eventAI.WaitForAction())
                {
                    InvokeActivateGameSequence();

                    Destroy(m_eventAI);
                    m_eventAI = null;

                    m_state = EState.WaitForBall;
                }
                break;

            case EState.WaitForBall:
                if (Ball.Instance.PlayerInPossession != m_player)
                {
                    m_state = EState.Done;
                }
                break;
        }

        return m_state != EState.Done;
    }

    public override PostponedSequenceState PostponeSequence()
    {
        if (m_eventAI != null)
        {
            m_eventAI.enabled = false;
            m_eventAI.Player.Stop(false);
        }

        return base.PostponeSequence();
    }

    public override void ResumeSequence()
    {
        if (m_eventAI != null)
        {
            m_eventAI.enabled = true;
        }
    }

    private void OnPositionsReached()
    {
        GameGlobals.ResetTimeScale();
        InvokeDeactivateGameSequence();

        m_state = EState.WaitForShooter;
    }

    private void OnShooterInPosition()
    {
        // The kick itself cannot be postponed.
        m_postponable = false;

        TimeHandler.UsePlayerMaxSpeed = false;

        Ball.Instance.AssignPlayerInPossession(m_player);
        Ball.Instance.SetPosition(m_params.Position, true);
        m_player.Physics.UpdateFacingDirection(GameGlobals.Pitch.CenterPoint);

        m_state = EState.WaitForPlayer;

        if (OnReady != null)
        {
            OnReady(0);
        }
    }
}
