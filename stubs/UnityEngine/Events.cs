// Stand-in for UnityEngine.Events (Unity engine): UnityEvent, UnityEvent<T0>, UnityEventBase and the
// UnityAction delegates. Runtime listeners are kept in order and called by Invoke on a snapshot, so a
// listener added or removed during an Invoke takes effect from the next one. There are no persistent
// (Inspector-authored) listeners here: GetPersistentEventCount is 0 and the per-index getters have no
// index to answer. No serialization of calls, no argument caching, no editor support.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Base of the UnityEvent family: runtime listener bookkeeping shared by all arities.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> m_Listeners = new List<Delegate>();

        /// <summary>Always 0: no calls are authored in an Inspector here.</summary>
        public int GetPersistentEventCount()
        {
            return 0;
        }

        /// <summary>There are no persistent calls, so every index is out of range.</summary>
        public string GetPersistentMethodName(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index), "This event has no persistent listeners.");
        }

        /// <summary>There are no persistent calls, so every index is out of range.</summary>
        public Object GetPersistentTarget(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index), "This event has no persistent listeners.");
        }

        /// <summary>Removes every runtime listener (as in Unity, persistent ones would stay).</summary>
        public void RemoveAllListeners()
        {
            m_Listeners.Clear();
        }

        internal void AddDelegate(Delegate call)
        {
            if (call == null)
            {
                throw new ArgumentNullException("call");
            }
            m_Listeners.Add(call);
        }

        internal void RemoveDelegate(Delegate call)
        {
            if (call == null)
            {
                return;
            }
            m_Listeners.RemoveAll(d => d.Equals(call));
        }

        internal Delegate[] Snapshot()
        {
            return m_Listeners.ToArray();
        }
    }

    /// <summary>A zero-argument event.</summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent()
        {
        }

        public void AddListener(UnityAction call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveDelegate(call);
        }

        public void Invoke()
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction)d)();
            }
        }
    }

    /// <summary>A one-argument event.</summary>
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        internal UnityEvent()
        {
        }

        public void AddListener(UnityAction<T0> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveDelegate(call);
        }

        internal void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
