/*
 * Holds a table of state objects keyed by T and runs the hooks of the current one. Each key must
 * be added with AddState before it is triggered. TriggerState(type) leaves the current state and
 * enters the new one at once. The delayed form only records a pending change, which Update counts
 * down. Update applies the pending change before that frame's update, so the new state gets its
 * first StateUpdate in the same frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Velverix.Utilities
{
    /// <summary>
    /// State machine whose states are IState objects; the owner adds them once and calls Update
    /// every frame.
    /// </summary>
    public class StateMachineClass<T>
    {
        private Dictionary<T, IState<T>> m_states = new Dictionary<T, IState<T>>();
        private IState<T> m_currentState = null;
        private T m_currentStateType;
        private float m_timeInState = 0.0f;

        private bool m_hasPendingState = false;
        private T m_pendingState;
        private float m_pendingDelay = 0.0f;

        public bool HasCurrentState
        {
            get { return m_currentState != null; }
        }

        public T CurrentStateType
        {
            get { return m_currentStateType; }
        }

        public float TimeInState
        {
            get { return m_timeInState; }
        }

        public void AddState(T type, IState<T> state)
        {
            // This gives the state the link to the machine that its TimeInCurrentState and
            // TriggerState calls use.
            state.StateMachine = this;
            m_states[type] = state;
        }

        /// <summary>
        /// Leaves the current state and enters the given one at once; a pending delayed change is
        /// dropped.
        /// </summary>
        public void TriggerState(T type)
        {
            m_hasPendingState = false;

            if (m_currentState != null)
            {
                m_currentState.StateLeave();
            }

            // An unknown key throws from the dictionary after the old state has already run
            // StateLeave.
            m_currentState = m_states[type];
            m_currentStateType = type;
            m_timeInState = 0.0f;
            m_currentState.StateEnter();
        }

        public void TriggerState(T type, float delay)
        {
            // A second delayed call replaces the first, so only one change can be pending.
            m_hasPendingState = true;
            m_pendingState = type;
            m_pendingDelay = delay;
        }

        public void Update()
        {
            if (m_hasPendingState)
            {
                // Example: a delay of 0.5 with 0.2 s frames counts down to 0.3, 0.1 and then -0.1,
                // so the change happens on the third Update. A delay of 0 or less fires on the
                // next Update.
                m_pendingDelay -= Time.deltaTime;

                if (m_pendingDelay <= 0.0f)
                {
                    TriggerState(m_pendingState);
                }
            }

            if (m_currentState == null)
            {
                return;
            }

            // This runs after any change made above, so a freshly entered state already shows one
            // frame's delta on its first update.
            m_timeInState += Time.deltaTime;

            if (m_currentState.ShouldRunStateUpdate())
            {
                m_currentState.StateUpdate();
            }
        }
    }
}
