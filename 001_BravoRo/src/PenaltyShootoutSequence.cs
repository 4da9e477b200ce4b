/*
 * Runs a penalty shootout as a per-frame state machine built on the single-penalty base class.
 * Activate stores the params, pauses the session and hooks the goal event, then each Run call
 * handles one state. The first Run sorts both squads by shooting skill and sends everyone to
 * random centre-pitch spots. After that each kick goes through shooter and keeper setup, a shot
 * driven by a fresh PenaltyShotAI, a one-second pause, a victory check and a hand-over to the
 * other team. All kicks go at one goal, m_roundCount rises once per full pair, and Run keeps
 * returning true until EarlyEndRoutine records a winner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PenaltyShootoutSequence : PenaltyShotSequence
{
    /// <summary>
    /// Kick-cycle states, one handled per Run call; Activate restarts the cycle at SetupSequence.
    /// </summary>
    enum ESequenceState
    {
        SetupSequence,
        WaitForPositions,
        WaitForShotSetup,
        WaitForDelay,
        WaitForShot,
        WaitForPostShotDelay,
        Shootout,
        SuddenDeath,
        Done,
    }

    ESequenceState m_sequenceState = ESequenceState.WaitForPositions;
   
    /// <summary>
    /// Added to the target goal's goal-line centre for the keeper whose team is kicking, so he
    /// waits 15 units toward lower x.
    /// </summary>
    private readonly Vector2 m_waitingOffset = new Vector2(-15, 0);

    PenaltyShootoutParams m_params;
    Team m_homeTeam;
    Team m_awayTeam;
    Team m_kickingTeam;
    bool m_leftSideGoal;
    /// <summary>
    /// True when the params' team is the home team; NextShooter and CheckVictory use it to decide
    /// which kick closes a round.
    /// </summary>
    bool m_homeTeamStarted;
    /// <summary>
    /// Set only by EarlyEndRoutine; once true, Run returns false and no new shot is set up.
    /// </summary>
    bool m_teamHasWon;
    /// <summary>
    /// Completed rounds, raised in NextRound after the second-kicking team has shot; it also picks
    /// the shooter index.
    /// </summary>
    int m_roundCount;

    Player m_homeGoalkeeper;
    Player m_awayGoalkeeper;
    Player m_defendingKeeper;

    /// <summary>
    /// Field players sorted by ShootSkill in SetupTeams; each round's shooter is index m_roundCount
    /// modulo the list size.
    /// </summary>
    List<Player> m_sortedHomeTeamPlayers;
    List<Player> m_sortedAwayTeamPlayers;
    /// <summary>
    /// Rounds played under normal rules before CheckVictory switches to sudden-death rules.
    /// </summary>
    const int c_regularRoundsNum = 5;
	
	public override Team GetTeamInControl()
	{
		if(m_kickingTeam == null) return null;
		return m_kickingTeam;
	}

    public override void Activate(bool wasReactivated, SequenceParams sequenceParams)
    {
        // When the params are not PenaltyShootoutParams, a default is built with the home team
        // kicking at the left goal.
        m_params = sequenceParams as PenaltyShootoutParams;
        if(m_params == null)
        {
            //Default to home team and left goal
            m_params = new PenaltyShootoutParams(TeamManager.Instance.HomeTeam, GameGlobals.Pitch.LeftGoal);
        }

        m_sequenceState = ESequenceState.WaitForPositions;

        m_homeTeam = TeamManager.Instance.HomeTeam;
        m_awayTeam = TeamManager.Instance.AwayTeam;
        // Both flags are fixed for the whole shootout because the target goal never changes
        // between kicks.
        m_leftSideGoal = m_params.TargetGoal == GameGlobals.Pitch.LeftGoal;
        m_homeTeamStarted = m_params.Team == m_homeTeam;

        m_homeTeam.SetReceiver(null);
        m_awayTeam.SetReceiver(null);

        m_homeTeam.SetForbiddenArea();
        m_awayTeam.SetForbiddenArea();

        Ball.Instance.ReleaseBall();
        Ball.Instance.SetPosition(m_params.Position);

        GameSettings.Current.usePenaltyNoise = true;

        DeactivateControl();
        m_sequenceState = ESequenceState.SetupSequence;

        GameSession.IsGamePaused = true;

        // The camera script is looked up once and kept; Deactivate and SetupShooterAndGoalie use
        // it without a null check, so Activate must run first.
        if(!m_cameraFollowScript)
        {
            m_cameraFollowScript = Camera.main.GetComponent<CameraFollowTarget>();
        }

        // Added here and removed in Deactivate, so each Activate must be paired with a Deactivate
        // or OnGoalScored is attached twice.
        GameGlobals.BallOut.EventGoalMade += OnGoalScored;
    }
    

    public override void Deactivate()
    {
        GameGlobals.BallOut.EventGoalMade -= OnGoalScored;

		m_cameraFollowScript.SetStateToNormalView();
        GameSettings.Current.usePenaltyNoise = false;

    }

    private void SetupTeams(bool usingLeftGoal)
    {
        m_kickingTeam = m_params.Team;
        // Both teams get the same side flag, the inverse of whether the left goal is the target,
        // since every kick goes at the same goal.
        m_homeTeam.IsLeftSide = !usingLeftGoal;
        m_awayTeam.IsLeftSide = !usingLeftGoal;

        m_sortedHomeTeamPlayers = new List<Player>(m_homeTeam.FieldPlayers);
        m_sortedAwayTeamPlayers = new List<Player>(m_awayTeam.FieldPlayers);

        // Ascending sort puts the weakest shooter at index 0, so in round 0 each team sends its
        // lowest-ShootSkill player.
        m_sortedHomeTeamPlayers.Sort((p1,p2) => p1.ShootSkill.CompareTo(p2.ShootSkill));
        m_sortedAwayTeamPlayers.Sort((p1,p2) => p1.ShootSkill.CompareTo(p2.ShootSkill));

        foreach (Player player in m_sortedHomeTeamPlayers)
        {
            player.Physics.SetDesiredPosition(
                PitchPositionHelper.GetRandomPitchCenterPosition());
            player.PlayerAI.enabled = true;
        }
        
        foreach (Player player in m_sortedAwayTeamPlayers)
        {
            player.Physics.SetDesiredPosition(
                PitchPositionHelper.GetRandomPitchCenterPosition());
            player.PlayerAI.enabled = true;
        }

        m_homeGoalkeeper = m_homeTeam.GoalKeeper;
        m_awayGoalkeeper = m_awayTeam.GoalKeeper;
        // Initial keeper roles follow the first kicking team; SetupShooterAndGoalie repeats this
        // for every later kick.
        SetupKeepers(m_kickingTeam == m_homeTeam);
    }

    /// <summary>
    /// Sets up keepers
    /// </summary>
    /// <param name="homeTeamIsKicking">True if home team is kicking, false if away is kicking, thus away keeper is defending</param>
    private void SetupKeepers(bool homeTeamIsKicking)
    {
        Player waitingKeeper =  null;
        if(homeTeamIsKicking)
        {
            m_defendingKeeper = m_awayGoalkeeper;
            waitingKeeper = m_homeGoalkeeper;
        }
        else
        {
            m_defendingKeeper = m_homeGoalkeeper;
            waitingKeeper = m_awayGoalkeeper;
        }

        // The defender is prepared with true; the kicking side's keeper is moved beside the target
        // goal line by m_waitingOffset and prepared with false.
        m_defendingKeeper.PlayerAI.GoalKeeperAI.PreparePenaltyShot(true);
        waitingKeeper.Physics.SetDesiredPosition(m_params.TargetGoal.GoalLineCenterPoint + m_waitingOffset);

        waitingKeeper.PlayerAI.GoalKeeperAI.PreparePenaltyShot(false);
    }

    public override bool Run()
    {
        // SetupSequence lasts one call, and positions are awaited from the next Run on.
        if (m_sequenceState == ESequenceState.SetupSequence)
        {
            SetupTeams(m_params.TargetGoal == GameGlobals.Pitch.LeftGoal);
            m_sequenceState = ESequenceState.WaitForPositions;
        }
        else if (m_sequenceState == ESequenceState.WaitForPositions)
        {
            if(HasPlayersReachedPositions(true))
            {
                // Once m_teamHasWon is true, reaching positions no longer sets up a new shooter.
                if(!m_teamHasWon)
                {
                    SetupShooterAndGoalie(m_kickingTeam == m_homeTeam);
                }
            }
        }
        else if (m_sequenceState == ESequenceState.WaitForShotSetup)
        {
            // Shot setup waits until both the shooter and the defending keeper arrive, then raises
            // OnReady with 0 before arming the shot.
            if (m_shooter.Physics.HasReachedPosition() && m_defendingKeeper.Physics.HasReachedPosition())
            {
                if(Sequence.OnReady != null)
                {
                    Sequence.OnReady(0);
                }

                PrepareShot();
            }
        }
        else if (m_sequenceState == ESequenceState.WaitForDelay)
        {
            if(WaitForDelay())
            {
                m_sequenceState = ESequenceState.WaitForShot;
            }
        }
        else if (m_sequenceState == ESequenceState.WaitForShot)
        {
            // While a registered OnWaitingForReady handler answers true, Run returns early and the
            // shooter AI is not polled.
            if(Sequence.OnWaitingForReady != null && Sequence.OnWaitingForReady(0))
            {
                return true;
            }

            // OnWaitForDecision turns false once the shooter AI's WaitForAction is finished;
            // GoToWait then restarts the shared one-second timer for the post-shot pause.
            if(!OnWaitForDecision())
            {
                //Take decision is done
                GoToWait();
                m_sequenceState = ESequenceState.WaitForPostShotDelay;;
            }
        }
        else if (m_sequenceState == ESequenceState.WaitForPostShotDelay)
        {
            if(WaitForDelay())
            {
                // Victory is checked only after the post-shot delay; on a win EarlyEndRoutine ends
                // the sequence one second later.
                Team victoryTeam = CheckVictory();
                if(victoryTeam != null)
                {
                    StartCoroutine(EarlyEndRoutine());
                }
                else
                {
                    NextShooter();
                }

                // NextShooter has already moved to WaitForShotSetup; this line resets that to
                // WaitForPositions. The next Run sees positions already reached and calls
                // SetupShooterAndGoalie again for the same kicking team. After a win nothing is set
                // up while the last shot plays out.
                m_sequenceState = victoryTeam != null ? ESequenceState.Done : ESequenceState.WaitForPositions;
            }
        
        }

        // True while the shootout continues; false only after EarlyEndRoutine has run.
        return !m_teamHasWon;
    }

    private IEnumerator EarlyEndRoutine()
    {
        // WaitForSeconds counts scaled time, so this hold lasts longer in real time whenever the
        // time scale is below 1.
        yield return new WaitForSeconds(1f);
        m_teamHasWon = true;
    }

    private void SetupShooterAndGoalie(bool homeTeamIsKicking)
    {
        Ball.Instance.ReleaseBall();
        Ball.Instance.SetPosition(m_params.Position);
        // Example with 4 field players: rounds 0 to 3 use indices 0 to 3 and round 5 uses index 1,
        // so in long sudden deaths shooters repeat in the same order.
        m_shooter = homeTeamIsKicking ? m_sortedHomeTeamPlayers[m_roundCount%m_sortedHomeTeamPlayers.Count] 
                        : m_sortedAwayTeamPlayers[m_roundCount%m_sortedAwayTeamPlayers.Count];

        m_shooter.Physics.SetDesiredPosition(
            new Vector2(m_params.Position.x, m_leftSideGoal 
                ? m_params.TargetGoal.PenaltyArea.yMax : m_params.TargetGoal.PenaltyArea.yMin));

        SetupKeepers(homeTeamIsKicking);

        m_sequenceState = ESequenceState.WaitForShotSetup;

        GameGlobals.BallOut.TurnChecksOnOff(true, false);
        TimeHandler.UsePlayerMaxSpeed = true;
        // Players walk to their spots under TimeWarp and max speed; PrepareShot resets the time
        // scale and UsePlayerMaxSpeed when the shot is armed.
        TimeHandler.SetTimeScale(TimeWarp);

		m_cameraFollowScript.SetStateToPenaltyView(m_params.Position);

        // Tap help is shown only when the shooter is not a PC player; NextShooter hides it again.
        if(!m_shooter.IsPCPlayer)
        {
            UIPenaltyTapHelper.Show(!m_leftSideGoal);
        }
    }

    private void PrepareShot()
    {
        // A new PenaltyShotAI is added for every kick, and NextShooter destroys it before the next
        // kick.
        m_shooterAI = m_shooter.gameObject.AddComponent<PenaltyShotAI>();

        Vector2 ballTargetPos = m_params.Position;
        // The AI aims at the spot shifted one ball radius along y, toward positive y for the left
        // goal and negative y otherwise.
        ballTargetPos.y += m_params.TargetGoal == GameGlobals.Pitch.LeftGoal ? Ball.Instance.Radius : -Ball.Instance.Radius;
        m_shooterAI.Setup(m_shooter, ballTargetPos);
        m_shooterAI.AICurveRange = m_aiCurveRange;
        
        Ball.Instance.TrySnatchBall(m_shooter);
        
        if(CollisionChecker.HasInstance)
        {
            CollisionChecker.Instance.enabled = true;
        }

        TimeHandler.UsePlayerMaxSpeed = false;
        
        GameGlobals.ResetTimeScale();

        InvokeDeactivateGameSequence();

        GoToWait();
        m_sequenceState = ESequenceState.WaitForDelay;


        if(OnShooterReady != null)
        {
            OnShooterReady();
        }
    }

    private void NextShooter()
    {
        UIPenaltyTapHelper.Hide();
        // Removed at once rather than at frame end, so the previous shooter carries no
        // PenaltyShotAI into the next kick.
        DestroyImmediate(m_shooterAI);
        m_shooterAI = null;
        m_shooter = null;

        if(CollisionChecker.HasInstance)
        {
            CollisionChecker.Instance.enabled = false;
        }

        // A round closes when the team that did not start has kicked. Example with home starting:
        // home kicks, no increment, away next; away kicks, m_roundCount rises, home next.
        if(m_kickingTeam == m_homeTeam)
        {
            if(!m_homeTeamStarted)
            {
                NextRound(m_kickingTeam);
            }

            m_kickingTeam = m_awayTeam;
        }
        else
        {
            if(m_homeTeamStarted)
            {
                NextRound(m_kickingTeam);
            }

            m_kickingTeam = m_homeTeam;
        }

        SetupShooterAndGoalie(m_kickingTeam == m_homeTeam);
    }

    private void NextRound(Team lastKickingTeam)
    {
        m_roundCount++;
    }

    private Team CheckVictory()
    {
        int homeTeamGoals = GameSession.Stats.GetGoalCount(m_homeTeam, true);
        int awayTeamGoals = GameSession.Stats.GetGoalCount(m_awayTeam, true);
        // Run calls this before NextShooter/NextRound, so m_roundCount misses the round the team
        // that kicked second has just closed; it is counted here.
        int roundCount = m_roundCount + (m_homeTeamStarted == (m_kickingTeam == m_homeTeam) ? 0 : 1);

        // Example with home starting: after away's fifth kick m_roundCount is still 4, plus 1
        // gives 5, so sudden-death rules apply.
        if(roundCount >= c_regularRoundsNum) //Sudden death started
        {
            // In sudden death a winner exists only when the goals differ after the second kicker
            // of a pair has shot; a lead after the first kick of the pair does not decide.
            if(homeTeamGoals == awayTeamGoals ||
                (m_homeTeamStarted && m_kickingTeam == m_homeTeam) ||
                (!m_homeTeamStarted && m_kickingTeam == m_awayTeam))
            {
                //No victory yet (If game is tied, always do one more round)
                return null;
            }
            else
            {
               return homeTeamGoals > awayTeamGoals ? m_homeTeam : m_awayTeam;
            }
        }
        else
        {
            // Regular rounds end early once the lead exceeds the rounds left. Example: after 3
            // full rounds at 3 to 0, 3 > 5 - 3 = 2, so home wins; at 2 to 0, 2 > 2 fails and play
            // goes on.
            if(Mathf.Abs(homeTeamGoals - awayTeamGoals) > c_regularRoundsNum - roundCount)
            {
                return homeTeamGoals > awayTeamGoals ? m_homeTeam : m_awayTeam;
            }
            else
            {
                return null;
            }
        }
    }

    private void OnGoalScored(Team team, Player player)
    {
        bool playerWasShooting = false;
        if(player.IsPCPlayer)
        {
            playerWasShooting =  TeamManager.Instance.PlayerControlledTeam == TeamManager.Instance.HomeTeam;
        }
        else
        {
            playerWasShooting =  TeamManager.Instance.OpponentControlledTeam == TeamManager.Instance.HomeTeam;
        }
    }
}
