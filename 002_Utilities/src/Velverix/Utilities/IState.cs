namespace Velverix.Utilities
{
    /// <summary>
    /// One state of a StateMachineClass. The machine calls the hooks and tells the state how long
    /// it has been current; a state moves the machine on with TriggerState.
    /// </summary>
    public abstract class IState<T>
    {
        private StateMachineClass<T> m_stateMachine;

        internal StateMachineClass<T> StateMachine
        {
            set { m_stateMachine = value; }
        }

        /// <summary>
        /// Seconds since this state was entered.
        /// </summary>
        protected float TimeInCurrentState
        {
            get { return m_stateMachine.TimeInState; }
        }

        /// <summary>
        /// Checked before every StateUpdate; a state that triggers another one here returns false.
        /// </summary>
        public virtual bool ShouldRunStateUpdate()
        {
            return true;
        }

        public virtual void StateEnter()
        {
        }

        public virtual void StateUpdate()
        {
        }

        public virtual void StateLeave()
        {
        }

        protected void TriggerState(T state)
        {
            m_stateMachine.TriggerState(state);
        }

        /// <summary>
        /// The change happens once delay seconds have passed in the machine's Update.
        /// </summary>
        protected void TriggerState(T state, float delay)
        {
            m_stateMachine.TriggerState(state, delay);
        }
    }
}
