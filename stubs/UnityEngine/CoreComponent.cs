// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine core).
// A component belongs to one GameObject and looks up its siblings, children and parents.
// Behaviour adds the enabled flag (OnEnable/OnDisable through EngineLoop). MonoBehaviour adds the
// script side: coroutines and Invoke/InvokeRepeating by method name, run by the frame loop in
// EngineLoop.cs. Messages (Awake, Start, Update, ...) are found by name with reflection, as Unity
// does; there is no editor, serialization callback or SendMessage here.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.m_Transform;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);

        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);

    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        /// <summary>Enabling runs OnEnable (and Awake first if it never ran) while the GameObject is active; disabling runs OnDisable.</summary>
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Destroyed || m_GameObject == null) return;
                EngineLoop.OnEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => !m_Destroyed && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // lifecycle state, kept by EngineLoop
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_OnEnableCalled;
        internal int m_Order;
        internal long m_Seq;

        /// <summary>Starts a coroutine: it runs now up to its first yield, then each frame per what it yields.
        /// On an inactive GameObject it does not start (error logged, null returned), as in Unity.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return CoroutineRunner.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            CoroutineRunner.Stop(routine);
        }

        public void StopAllCoroutines() => CoroutineRunner.StopAll(this);

        /// <summary>Calls the named method of this behaviour after time seconds of game (scaled) time.</summary>
        public void Invoke(string methodName, float time) => InvokeScheduler.Add(this, methodName, time, -1f);

        /// <summary>Calls the named method after time seconds, then every repeatRate seconds.</summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0.00001f && repeatRate != 0f) throw new UnityException("Invoke repeat rate has to be larger than 0.00001F");
            InvokeScheduler.Add(this, methodName, time, repeatRate);
        }

        /// <summary>Cancels this behaviour's pending Invoke calls of the named method.</summary>
        public void CancelInvoke(string methodName) => InvokeScheduler.Cancel(this, methodName);
    }

    internal class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
