using System;
using System.Collections.Generic;
using UnityEngine;

namespace Velverix.Utilities
{
    /// <summary>
    /// State machine whose states are three callbacks (enter, update, leave); any of them may be
    /// null. The owner calls Update every frame.
    /// </summary>
    public class StateMachine<T>
    {
        private class State
        {
            public Action enter;
            public Action update;
            public Action leave;
        }

        public event Action<T> OnStateChange;

        private Dictionary<T, State> m_states = new Dictionary<T, State>();
        private State m_currentState = null;
        private T m_currentStateType;
        private float m_timeInState = 0.0f;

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

        public void AddState(T type, Action enter, Action update, Action leave)
        {
            m_states[type] = new State { enter = enter, update = update, leave = leave };
        }

        public void TriggerState(T type)
        {
            if (m_currentState != null && m_currentState.leave != null)
            {
                m_currentState.leave();
            }

            m_currentState = m_states[type];
            m_currentStateType = type;
            m_timeInState = 0.0f;

            if (m_currentState.enter != null)
            {
                m_currentState.enter();
            }

            // Listeners hear of the change once the state has entered (MPGame's menu shows the
            // squad screen on WaitingForStart, whose enter sets the teams up).
            if (OnStateChange != null)
            {
                OnStateChange(type);
            }
        }

        public void Update()
        {
            if (m_currentState == null)
            {
                return;
            }

            m_timeInState += Time.deltaTime;

            if (m_currentState.update != null)
            {
                m_currentState.update();
            }
        }
    }
}
