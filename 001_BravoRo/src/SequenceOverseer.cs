using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs one sequence at a time (its components sit on this object and its children). Requests
/// made while a sequence runs wait in a queue; a postponable sequence that is cut short is put
/// aside and resumed afterwards. Open play itself is the GameSequence, switched on and off by the
/// running sequence and not counted as a running sequence.
/// </summary>
public class SequenceOverseer : MonoBehaviour
{
    public static event Action<ESequenceType> OnSequenceActivated;
    public static event Action<ESequenceType> OnSequenceDeactivated;

    /// <summary>
    /// Raised when the last sequence has run out and play goes on without one.
    /// </summary>
    public static event Action OnStopSequenceLoop;

    private Dictionary<ESequenceType, Sequence> m_sequences = new Dictionary<ESequenceType, Sequence>();
    private HashSet<Sequence> m_setupDone = new HashSet<Sequence>();
    private GameSequence m_gameSequence = null;

    private Sequence m_activeSequence = null;
    private Sequence m_endingSequence = null;
    private ESequenceType m_activeType;
    private SequenceParams m_activeParams = null;
    // The sequence named as next by the one that ran out: it runs for its type even where another
    // sequence is found under that type (the tutorial steps share one type).
    private Sequence m_chainedSequence = null;

    private List<KeyValuePair<ESequenceType, SequenceParams>> m_queue = new List<KeyValuePair<ESequenceType, SequenceParams>>();
    private Stack<PostponedSequenceState> m_postponed = new Stack<PostponedSequenceState>();

    public Sequence ActiveSequence
    {
        get { return m_activeSequence; }
    }

    public bool IsRunningAnySequence
    {
        get { return m_activeSequence != null; }
    }

    public ESequenceType? GetActiveSequenceType()
    {
        if (m_activeSequence == null)
        {
            return null;
        }

        return m_activeType;
    }

    /// <summary>
    /// Finds the sequence components and forgets any earlier state.
    /// </summary>
    public void Setup()
    {
        m_activeSequence = null;
        m_activeParams = null;
        m_queue.Clear();
        m_postponed.Clear();
        m_chainedSequence = null;
        CollectSequences();
    }

    private void CollectSequences()
    {
        m_sequences.Clear();

        foreach (Sequence sequence in GetComponentsInChildren<Sequence>(true))
        {
            if (sequence is GameSequence)
            {
                m_gameSequence = (GameSequence)sequence;
            }
            else if (!m_sequences.ContainsKey(sequence.m_sequenceType))
            {
                m_sequences.Add(sequence.m_sequenceType, sequence);
            }
        }
    }

    private Sequence GetSequence(ESequenceType type)
    {
        Sequence sequence;

        if (!m_sequences.TryGetValue(type, out sequence))
        {
            CollectSequences();
            m_sequences.TryGetValue(type, out sequence);
        }

        return sequence;
    }

    private static ESequenceType GetTypeOf(Sequence sequence)
    {
        return sequence.m_sequenceType;
    }

    void Update()
    {
        if (m_activeSequence == null)
        {
            return;
        }

        Sequence running = m_activeSequence;

        if (!running.Run() && m_activeSequence == running)
        {
            EndActiveSequence(true);
        }
    }

    public void StartSequence(ESequenceType type)
    {
        StartSequence(type, null);
    }

    /// <summary>
    /// Starts the sequence now. A running postponable sequence is put aside, a running kick-off
    /// lets the new one wait behind it, any other running sequence is ended.
    /// </summary>
    public void StartSequence(ESequenceType type, SequenceParams data)
    {
        if (m_activeSequence != null)
        {
            // Started from a listener of the sequence that is ending: it goes first after it.
            if (m_activeSequence == m_endingSequence)
            {
                m_queue.Insert(0, new KeyValuePair<ESequenceType, SequenceParams>(type, data));
                return;
            }

            if (m_activeSequence.IsPostponable && m_activeSequence is PostponableSequence)
            {
                m_postponed.Push(((PostponableSequence)m_activeSequence).PostponeSequence());
                m_activeSequence = null;
            }
            else if (!m_activeSequence.IsRegularSequence)
            {
                m_queue.Insert(0, new KeyValuePair<ESequenceType, SequenceParams>(type, data));
                return;
            }
            else
            {
                EndActiveSequence(false);
            }
        }

        ActivateSequence(type, data, false);
    }

    public void QueueSequence(ESequenceType type, SequenceParams data)
    {
        // Queued even when none runs: StartSequenceInternal queues the substitution before starting
        // the goal or card it follows; a type already waiting (a goal asks twice) is not added again.
        if (m_queue.Exists(entry => entry.Key == type))
        {
            return;
        }

        m_queue.Add(new KeyValuePair<ESequenceType, SequenceParams>(type, data));
    }

    /// <summary>
    /// Activates the running sequence again from its start with the same params.
    /// </summary>
    public void RestartSequence()
    {
        if (m_activeSequence != null)
        {
            m_activeSequence.Activate(true, m_activeParams);
        }
    }

    /// <summary>
    /// Ends the running sequence and drops whatever would have followed it.
    /// </summary>
    public void DeactivateActiveSequence()
    {
        m_queue.Clear();
        m_postponed.Clear();
        m_chainedSequence = null;

        if (m_activeSequence != null)
        {
            EndActiveSequence(false);
        }
    }

    /// <summary>
    /// Ends the sequence of this type, whether it runs or waits in the queue (the other device
    /// ended it).
    /// </summary>
    public void DeactivateSequence(ESequenceType type)
    {
        if (m_activeSequence != null && m_activeType == type)
        {
            EndActiveSequence(true);
            return;
        }

        m_queue.RemoveAll(entry => entry.Key == type);
    }

    public void ActivateGameSequence()
    {
        if (m_gameSequence == null)
        {
            return;
        }

        if (SetupOnce(m_gameSequence))
        {
            m_gameSequence.Activate(false, null);
        }
    }

    public void DeactivateGameSequence()
    {
        if (m_gameSequence == null)
        {
            return;
        }

        if (SetupOnce(m_gameSequence))
        {
            m_gameSequence.Deactivate();
        }
    }

    private bool SetupOnce(Sequence sequence)
    {
        if (m_setupDone.Contains(sequence))
        {
            return true;
        }

        if (!sequence.Setup())
        {
            Debug.LogError("Sequence setup failed: " + sequence.name);
            return false;
        }

        m_setupDone.Add(sequence);
        return true;
    }

    private void ActivateSequence(ESequenceType type, SequenceParams data, bool wasReactivated)
    {
        Sequence sequence = GetSequence(type);

        if (m_chainedSequence != null && GetTypeOf(m_chainedSequence) == type)
        {
            sequence = m_chainedSequence;
            m_chainedSequence = null;
        }

        if (sequence == null)
        {
            Debug.LogError("No sequence for " + type);
            ContinueWithNext();
            return;
        }

        if (!SetupOnce(sequence))
        {
            ContinueWithNext();
            return;
        }

        m_activeSequence = sequence;
        m_activeType = type;
        m_activeParams = data;

        sequence.Prepare(this, type, data);

        // The listeners wake and clear the players first (e.g. MPGameManager turns the remote
        // players' AI on); the sequence then takes over the players it controls.
        if (OnSequenceActivated != null)
        {
            OnSequenceActivated(type);
        }

        sequence.Activate(wasReactivated, data);
    }

    /// <summary>
    /// The listeners still see the ended sequence as the active one; what they start or queue
    /// follows it. When it ran out by itself, the sequence it names as next waits behind those
    /// already queued.
    /// </summary>
    private void EndActiveSequence(bool continueFlow)
    {
        Sequence ended = m_activeSequence;
        ESequenceType endedType = m_activeType;

        m_endingSequence = ended;
        ended.Deactivate();

        if (OnSequenceDeactivated != null)
        {
            OnSequenceDeactivated(endedType);
        }

        m_endingSequence = null;
        m_activeSequence = null;
        m_activeParams = null;

        if (continueFlow)
        {
            if (ended.m_nextSequence != null)
            {
                m_queue.Add(new KeyValuePair<ESequenceType, SequenceParams>(GetTypeOf(ended.m_nextSequence), null));
                m_chainedSequence = ended.m_nextSequence;
            }

            ContinueWithNext();
        }
    }

    private void ContinueWithNext()
    {
        if (m_postponed.Count > 0)
        {
            PostponedSequenceState state = m_postponed.Pop();
            m_activeSequence = state.Sequence;
            m_activeType = state.Type;
            m_activeParams = state.Params;
            state.Sequence.ResumeSequence();
            return;
        }

        if (m_queue.Count > 0)
        {
            KeyValuePair<ESequenceType, SequenceParams> next = m_queue[0];
            m_queue.RemoveAt(0);
            ActivateSequence(next.Key, next.Value, false);
            return;
        }

        if (OnStopSequenceLoop != null)
        {
            OnStopSequenceLoop();
        }
    }
}
