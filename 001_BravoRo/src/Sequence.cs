using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One step of the match (or tutorial) flow. The SequenceOverseer activates it, calls Run every
/// frame while Run returns true, then deactivates it and goes on with the next sequence.
/// </summary>
public class Sequence : MonoBehaviour
{
    /// <summary>
    /// Multiplayer: while this returns true for a section, the sequence waits for the other device.
    /// </summary>
    public static Func<int, bool> OnWaitingForReady = null;

    /// <summary>
    /// Multiplayer: a sequence reports that it reached a section.
    /// </summary>
    public static Action<int> OnReady = null;

    /// <summary>
    /// Raised when the players of both teams have reached the positions a sequence gave them.
    /// </summary>
    public static event Action OnPlayersReady;

    /// <summary>
    /// The type the overseer runs this component for.
    /// </summary>
    public ESequenceType m_sequenceType;

    /// <summary>
    /// Started once this sequence has run out (e.g. intro, half time and goal celebration are
    /// followed by the kick-off); null when play simply resumes.
    /// </summary>
    public Sequence m_nextSequence = null;

    /// <summary>
    /// Time scale used while players walk into position.
    /// </summary>
    public float m_timeWarp = 2.0f;

    protected bool m_postponable = false;
    protected bool m_isRegularSequence = true;
    protected List<Player> controlledPlayers = new List<Player>();

    private SequenceOverseer m_overseer = null;
    private ESequenceType m_activeType;
    private SequenceParams m_activeParams;
    private bool m_playersReady = false;

    public float TimeWarp
    {
        get { return m_timeWarp; }
    }

    /// <summary>
    /// While set, another sequence may put this one aside instead of ending it.
    /// </summary>
    public bool IsPostponable
    {
        get { return m_postponable; }
    }

    /// <summary>
    /// A sequence that is not regular (the kick-off) is never cut short: sequences started while
    /// it runs wait behind it.
    /// </summary>
    public bool IsRegularSequence
    {
        get { return m_isRegularSequence; }
    }

    protected ESequenceType ActiveType
    {
        get { return m_activeType; }
    }

    protected SequenceParams ActiveParams
    {
        get { return m_activeParams; }
    }

    /// <summary>
    /// Called by the overseer right before Activate.
    /// </summary>
    public void Prepare(SequenceOverseer overseer, ESequenceType type, SequenceParams data)
    {
        m_overseer = overseer;
        m_activeType = type;
        m_activeParams = data;
        m_playersReady = false;
    }

    /// <summary>
    /// Called once before the first activation; false when the sequence cannot run.
    /// </summary>
    public virtual bool Setup()
    {
        return true;
    }

    public virtual void Activate(bool wasReactivated, SequenceParams data = null)
    {
    }

    public virtual void Deactivate()
    {
    }

    /// <summary>
    /// Returns true while the sequence is still running.
    /// </summary>
    public virtual bool Run()
    {
        return false;
    }

    public virtual Team GetTeamInControl()
    {
        return null;
    }

    public bool GetIsPlayerControlled(Player player)
    {
        return controlledPlayers.Contains(player);
    }

    public virtual bool HasPlayersReachedPositions(bool includeGoalKeeper)
    {
        TeamManager teams = TeamManager.Instance;
        bool reached = teams.HomeTeam.HasPlayersReachedPositions(includeGoalKeeper) && teams.AwayTeam.HasPlayersReachedPositions(includeGoalKeeper);

        if (reached && !m_playersReady)
        {
            m_playersReady = true;

            if (OnPlayersReady != null)
            {
                OnPlayersReady();
            }
        }

        return reached;
    }

    /// <summary>
    /// Hands the match back: team AIs, the player controller and collisions run again.
    /// </summary>
    protected void ActivateControl()
    {
        if (TeamManager.HasInstance)
        {
            TeamManager.Instance.ActivateTeamAIs();
        }

        if (PlayerController.HasInstance)
        {
            PlayerController.Instance.enabled = true;
        }

        if (CollisionChecker.HasInstance)
        {
            CollisionChecker.Instance.enabled = true;
        }
    }

    /// <summary>
    /// Takes the match away from the team AIs, the player controller and collisions while the
    /// sequence places the players.
    /// </summary>
    protected void DeactivateControl()
    {
        if (TeamManager.HasInstance)
        {
            TeamManager.Instance.DeactivateTeamAIs();
        }

        if (PlayerController.HasInstance)
        {
            PlayerController.Instance.enabled = false;
        }

        if (CollisionChecker.HasInstance)
        {
            CollisionChecker.Instance.enabled = false;
        }
    }

    /// <summary>
    /// Open play resumes (team AIs and player controller on) while this sequence may still run,
    /// e.g. until a thrown-in ball is back on the pitch. Collisions come back on with it: left off
    /// (DeactivateControl), a throw that stopped short of the touchline was never played again.
    /// </summary>
    protected void InvokeActivateGameSequence()
    {
        if (m_overseer != null)
        {
            m_overseer.ActivateGameSequence();
        }

        if (CollisionChecker.HasInstance)
        {
            CollisionChecker.Instance.enabled = true;
        }
    }

    /// <summary>
    /// Open play stops: team AIs and player controller off until the set piece is taken.
    /// </summary>
    protected void InvokeDeactivateGameSequence()
    {
        if (m_overseer != null)
        {
            m_overseer.DeactivateGameSequence();
        }
    }
}
