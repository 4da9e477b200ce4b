// Stand-in for the Unity engine: coroutine handles and yield instructions (EngineLoop runs them).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction
    {
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_methodName;
        internal bool m_done;
        internal object m_waitFor;
        internal int m_yieldFrame;
        internal int m_yieldTick;
        internal float m_resumeTime;
        internal readonly List<Coroutine> m_waiters = new List<Coroutine>();
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        /// <summary>Waits in scaled time.</summary>
        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction
    {
    }

    public partial class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Set by EngineLoop once a requested scene is built at the end of a frame. Unlike Unity's
        /// operation, no progress is reported.
        /// </summary>
        internal bool m_done;

        public bool isDone
        {
            get { return m_done; }
        }
    }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }
}
