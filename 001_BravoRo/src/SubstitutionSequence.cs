/*
 * Plays out substitutions as a state machine. Activate resumes a paused game, pauses the session,
 * subscribes to SubstitutionManager's swap-begin event and starts the substitution. Each event
 * gives the outgoing player a StepwiseRunAI that runs him to the pitch's xMin edge and past it.
 * When that run ends, SubstitutePlayer swaps him through SubstitutionManager and sends the
 * incoming player to his desired position with another StepwiseRunAI. Run polls these runs while
 * the request is open, then waits for all outgoing players to leave and all incoming ones to
 * arrive before finishing.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles the animation of a substitutrion
/// </summary>
public class SubstitutionSequence : Sequence
{
    enum EState
    {
        WaitForDonePressed,
        WaitForFieldPlayerRunOut,
        WaitForBenchedPlayerRunOut,
        Done
    }
    
    private TeamAndPositionParams m_params;

    /// <summary>
    /// Outgoing players' run AIs; an entry reads as null once SubstitutePlayer has destroyed it.
    /// </summary>
    private List<StepwiseRunAI> m_runOutAIs;
    /// <summary>
    /// Incoming players' run AIs, all destroyed together once every one of them has arrived.
    /// </summary>
    private List<StepwiseRunAI> m_benchedAIs;
    private EState m_state = EState.WaitForFieldPlayerRunOut;

	public override Team GetTeamInControl()
	{
		return m_params.Team;
	}

    public override void Activate(bool wasReactivated, SequenceParams sequenceParams)
    {

        if(Pause.IsGamePaused())
        {
            Pause.ResumeGame(true);
        }

        m_params = sequenceParams as TeamAndPositionParams;

        Ball.Instance.ReleaseBall();
        DeactivateControl();

        m_runOutAIs = new List<StepwiseRunAI>();
        m_benchedAIs = new List<StepwiseRunAI>();

        // Every EventSubstitutionSwapBegin raised while this sequence is active leads to
        // InitiateSubstitution for that field player; Deactivate removes the handler.
        SubstitutionManager.EventSubstitutionSwapBegin += OnSubstitutionReady;
        
        m_state = EState.WaitForDonePressed;
        SubstitutionManager.StartSubstitution(false);
        GameSession.IsGamePaused = true;
    }



    public override void Deactivate()
    {
        ActivateControl();

        if(TeamManager.HasInstance)
        {
            TeamManager.Instance.ActivateTeamAIs(true);
        }

        SubstitutionManager.EventSubstitutionSwapBegin -= OnSubstitutionReady;

        // A null list makes RunOutDone report done at once.
        m_runOutAIs = null;
    }

    private void OnSubstitutionReady(Player fieldPlayerKey)
    {
        InitiateSubstitution(fieldPlayerKey);  
    }
    
    public override bool Run()
    {
        // While a registered OnWaitingForReady handler answers true, no runner is advanced this
        // frame.
        if(Sequence.OnWaitingForReady != null && Sequence.OnWaitingForReady(0))
        {
            return true;
        }
        
        if(m_state == EState.WaitForDonePressed)
        {
            // While substitutions may still be requested, outgoing runs advance every frame and
            // incoming runs advance only once all current outgoing runs are finished; the result
            // is not used here.
            if(RunOutDone())
            {
                BenchedAIDoneRunning();
            }
            
            // When the request ends, the remaining outgoing runs and arrivals are finished in the
            // next two states.
            if(!SubstitutionManager.IsSubstitutionRequested)
            {
                m_state = EState.WaitForFieldPlayerRunOut;
            }
        }
        else if(m_state == EState.WaitForFieldPlayerRunOut)
        {
            if(RunOutDone())
            {
                m_state = EState.WaitForBenchedPlayerRunOut;
            }
        }
        else if (m_state == EState.WaitForBenchedPlayerRunOut)
        {
            if(BenchedAIDoneRunning())
            {
                m_state = EState.Done;

                // StepwiseRunAI components for players coming in are destroyed only after all of
                // them have arrived. Run-off AIs already destroy themselves in SubstitutePlayer.
                // Destroyed at once: their OnDestroy gives the player his AI back before the next
                // sequence (e.g. the throw-in he takes) sets its own.
                for(int i = m_benchedAIs.Count - 1; i >= 0; --i)
                {
                    MonoBehaviour.DestroyImmediate(m_benchedAIs[i]);
                }
                m_benchedAIs.Clear();
            }
        }

        return !(m_state == EState.Done);
    }

    private bool RunOutDone()
    {
        if(m_runOutAIs == null)
        {
            return true;
        }

        bool done = true;
        // Done only if every entry is null. An AI that finishes in this pass is destroyed inside
        // the loop but still counts as running, so true comes on the next call at the earliest.
        foreach(TemporaryPlayerAI runOutAI in m_runOutAIs)
        {
            if(runOutAI != null)
            {
                done = false;

                // Run returning false means the run-off is complete, and the player is swapped at
                // once.
                if(!runOutAI.Run())
                {
                    SubstitutePlayer(runOutAI);
                }
            }
        }

        return done;
    }

    private bool BenchedAIDoneRunning()
    {
        bool done = true;
        foreach(TemporaryPlayerAI benchedAI in m_benchedAIs)
        {
            // Calling Run advances each incoming player; done stays true only if no live AI
            // reports it is still running, and an empty list counts as done.
            if(benchedAI != null && benchedAI.Run())
            {
                done = false;
            }
        }

        return done;
    }

    private Player FetchRandomBenchedPlayer()
    {
        return m_params.Team.BenchedPlayers[Random.Range(0, m_params.Team.BenchedPlayers.Count)];
    }

    private void InitiateSubstitution(Player fieldPlayer)
    {
        StepwiseRunAI fieldPlayerAI = fieldPlayer.gameObject.AddComponent<StepwiseRunAI>();

        //Setup field player position in front of bench
        Vector2[] fieldPlayerWaypoints = new Vector2[2];
        // Waypoints: the pitch's xMin at mid height, then 10 units beyond it, off the pitch.
        fieldPlayerWaypoints[0] = new Vector2(GameGlobals.Pitch.Bounds.xMin, GameGlobals.Pitch.Bounds.center.y);
        fieldPlayerWaypoints[1] = new Vector2(GameGlobals.Pitch.Bounds.xMin - 10, GameGlobals.Pitch.Bounds.center.y);
        fieldPlayerAI.Setup(fieldPlayer, fieldPlayerWaypoints, fieldPlayer.Team == TeamManager.Instance.PlayerControlledTeam, false);

        m_runOutAIs.Add(fieldPlayerAI);
    }

    private void InitiateSubstitutionBenched(Player benchedPlayer)
    {
        StepwiseRunAI benchedPlayerAI = benchedPlayer.gameObject.AddComponent<StepwiseRunAI>();

        Vector2[] benchedPlayerWaypoints = new Vector2[2];
        // The run starts at the bench player's transform position passed through
        // ConvertScreenPosToWorld and ends at the position his physics wants him at.
        Vector2 benchedPlayerStartPosition = MathHelper.ConvertScreenPosToWorld(benchedPlayer.transform.position);
        benchedPlayer.Physics.Teleport(benchedPlayerStartPosition);//this fix instant movements directly after substitution (which is not good)

        benchedPlayerWaypoints[0] = benchedPlayerStartPosition;
        benchedPlayerWaypoints[1] = benchedPlayer.Physics.TrueDesiredPosition;
        benchedPlayerAI.Setup(benchedPlayer, benchedPlayerWaypoints, benchedPlayer.Team == TeamManager.Instance.PlayerControlledTeam, false);

        m_benchedAIs.Add(benchedPlayerAI);
    }

    private void SubstitutePlayer(TemporaryPlayerAI runOutPlayer)
    {
        Player fieldPlayer = runOutPlayer.Player;

        // Destroyed at once, so its OnDestroy (which gives the player his AI back) comes before
        // BenchPlayer switches the AI off; the entry then counts as null in RunOutDone.
        MonoBehaviour.DestroyImmediate(runOutPlayer);
        fieldPlayer.Stop(false);

        Player newPlayer = SubstitutionManager.DoSubstitution(fieldPlayer);
        // After a failed swap no incoming runner is added, so this swap puts nothing into
        // m_benchedAIs.
        if(newPlayer == null)
        {
            Debug.LogError("DoSubstitution - something went wrong");
            return;
        }

        UIPlayer uiPlayer = newPlayer.GetComponent<UIPlayer>();
        if(uiPlayer != null)
        {
            uiPlayer.UpdateAnimation(true);
        }
        else
        {
            Debug.LogError("Substituted player, but new player does not have UIPlayer component");
        }
        InitiateSubstitutionBenched(newPlayer);
    }
}
