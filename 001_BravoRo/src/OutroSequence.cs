/*
 * Ends the match with both teams walking off. Activate releases the ball, changes the ball-out
 * checks, pauses play with control off and listens for taps. The first Run call moves to
 * WaitForPositions and starts EndRoutine. EndRoutine switches the camera to the arena view and
 * gives every field player a StepwiseRunAI along a two-point path past the pitch's left edge. Run
 * then waits out m_runOutDelay before running those AIs, and finishes when all of them report
 * done. Deactivate puts the ball back on the centre spot and removes the tap handler.
 */
using System.Collections;
using System.Collections.Generic;
using Velverix.Victory;
using UnityEngine;

public class OutroSequence : Sequence
{
	public float m_playerSpacing = 5.0f;
	public float m_teamSpacing = 1.0f;
    public float m_pitchXMinOffset = 10.0f;
    /// <summary>
    /// Counted down in place by Run; this sequence does not run the temporary AIs until it reaches
    /// zero.
    /// </summary>
    public float m_runOutDelay = 2.0f;
    public float m_fastForwardSpeed = 2.0f;

    private CameraFollowTarget m_cameraFollowScript;
    private List<StepwiseRunAI> m_tempAIs;

    
    private enum EState
    {
        WaitForEnd,
        WaitForPositions,
        Done
    }
    private EState m_state;
    
    public override void Activate(bool wasReactivated, SequenceParams sequenceParams)
    {
        Ball.Instance.ReleaseBall();
        GameGlobals.BallOut.TurnChecksOnOff(false, true, true);
        DeactivateControl();
        m_state = EState.WaitForEnd;
        GameSession.IsGamePaused = true;

        InputWrapper.EventTap += OnSimpleTap;
    }

    public override Team GetTeamInControl()
    {
        return null;
    }

    private void DoEndStuff()
    {
        m_state = EState.WaitForPositions;

        if (m_cameraFollowScript == null)
            m_cameraFollowScript = Camera.main.GetComponent<CameraFollowTarget>();

        StartCoroutine(EndRoutine());
    }

    private IEnumerator EndRoutine()
    {
        m_cameraFollowScript.SetStateToArenaView();

        Pitch pitch = GameGlobals.Pitch;
        Team teamHome = TeamManager.Instance.GetTeam(true);
        Team teamAway = TeamManager.Instance.GetTeam(false);

        float baseTeamPosX = pitch.Bounds.xMin - m_pitchXMinOffset;
        Vector2 walkInPoint = new Vector2(pitch.Bounds.xMin, pitch.Bounds.center.y);

        Vector2 targetPos = Vector2.zero;
        // The path goes to the row's point on the left bound, then to a spot off the pitch. Every
        // player in a team gets the same target: the defaults give xMin-15 at centre y-1 for home
        // and y+1 for away.
        Vector2[] path = new Vector2[2];

        int i = 1;

        walkInPoint.y = pitch.Bounds.center.y - m_teamSpacing;
        path[0] = walkInPoint;

        m_tempAIs = new List<StepwiseRunAI>();
        foreach (Player player in teamHome.AllFieldPlayers)
        {
            player.PlayerAI.enabled = false;

            targetPos = new Vector2(baseTeamPosX - m_playerSpacing, pitch.Bounds.center.y - m_teamSpacing);
            path[1] = targetPos;

            StepwiseRunAI ai = player.gameObject.AddComponent<StepwiseRunAI>();
            ai.Setup(player, path, false, false, false);
            m_tempAIs.Add(ai);

            i++;
        }

        i = 1;

        walkInPoint.y = pitch.Bounds.center.y + m_teamSpacing;
        path[0] = walkInPoint;

        foreach (Player player in teamAway.AllFieldPlayers)
        {
            player.PlayerAI.enabled = false;

            targetPos = new Vector2(baseTeamPosX - m_playerSpacing, pitch.Bounds.center.y + m_teamSpacing);
            path[1] = targetPos;

            StepwiseRunAI ai = player.gameObject.AddComponent<StepwiseRunAI>();
            ai.Setup(player, path, false, false, false);
            m_tempAIs.Add(ai);

            i++;
        }

        // Nothing is awaited, so StartCoroutine runs the whole body at once and m_tempAIs is
        // filled before the next Run.
        yield break;
    }

    public override void Deactivate()
    {
        if (Ball.HasInstance)
        {
            Ball.Instance.SetPosition(GameGlobals.Pitch.CenterPoint, true);
        }

        InputWrapper.EventTap -= OnSimpleTap;
    }

    public override bool Run()
    {
        if (m_state == EState.WaitForEnd)
        {
            DoEndStuff();
        }
        else if (m_state == EState.WaitForPositions)
        {
            m_runOutDelay -= Time.deltaTime;
            if (m_runOutDelay <= 0.0f)
            {
                if (HavePlayersFinishedPath())
                {
                    m_state = EState.Done;
                }
            }
        }

        return m_state != EState.Done;
    }

    private bool HavePlayersFinishedPath()
    {
        // False until EndRoutine has created the list.
        if (m_tempAIs == null)
            return false;

        bool playersDone = true;
        foreach (StepwiseRunAI ai in m_tempAIs)
        {
            // Run returning true means that player is still on his path.
            if (ai.Run())
                playersDone = false;
        }

        return playersDone;
    }

    private void OnSimpleTap(Gesture gesture)
    {
        if (Pause.IsGamePaused())
            return;

        if (GameMode.mode == GameMode.EMode.Multiplayer)
            return;

        // Raises the time scale to TimeWarp times m_fastForwardSpeed.
        TimeHandler.SetTimeScale(TimeWarp * m_fastForwardSpeed);
    }
}
