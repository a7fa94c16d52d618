// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>): run-time listener lists, invoked in the order added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    // Only run-time listeners exist here (there are no scene files with persistent calls). They are
    // [NonSerialized], so Instantiate does not copy them, as in Unity.
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private List<Delegate> runtimeCalls = new List<Delegate>();

        private List<Delegate> calls
        {
            get
            {
                if (runtimeCalls == null)
                {
                    runtimeCalls = new List<Delegate>();
                }
                return runtimeCalls;
            }
        }

        protected void AddCall(Delegate call)
        {
            calls.Add(call);
        }

        // Removes every registration of the same target and method, as Unity's InvokableCallList does.
        protected void RemoveCall(Delegate call)
        {
            if (call == null)
            {
                return;
            }
            calls.RemoveAll(c => c != null && c.Equals(call));
        }

        // The listeners as they are when Invoke starts: listeners added or removed during the call
        // take effect on the next Invoke.
        protected Delegate[] PrepareInvoke()
        {
            return calls.ToArray();
        }

        // Unity skips a listener whose target is a destroyed UnityEngine.Object.
        protected static bool AllowInvoke(Delegate call)
        {
            if (call == null)
            {
                return false;
            }
            Object unityTarget = call.Target as Object;
            if (!ReferenceEquals(unityTarget, null))
            {
                return unityTarget != null;
            }
            return true;
        }

        // Removes the run-time listeners (persistent ones would stay, as in Unity).
        public void RemoveAllListeners()
        {
            calls.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveCall(call);
        }

        // Exceptions of a listener propagate to the caller, as in Unity.
        public void Invoke()
        {
            foreach (Delegate call in PrepareInvoke())
            {
                if (AllowInvoke(call))
                {
                    ((UnityAction)call)();
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in PrepareInvoke())
            {
                if (AllowInvoke(call))
                {
                    ((UnityAction<T0>)call)(arg0);
                }
            }
        }
    }
}
