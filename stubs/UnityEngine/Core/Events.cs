// Engine stand-in: UnityEngine.Events. Listeners added in code, and persistent listeners, which a scene
// would hold and which the code building a scene here adds with AddPersistentListener.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [System.Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<System.Delegate> _persistent = new List<System.Delegate>();
        List<System.Delegate> _runtime = new List<System.Delegate>();

        public int GetPersistentEventCount() { return _persistent.Count; }

        public Object GetPersistentTarget(int index) { return _persistent[index].Target as Object; }

        internal void AddPersistent(System.Delegate call) { _persistent.Add(call); }
        internal void AddRuntime(System.Delegate call) { _runtime.Add(call); }
        /// <summary>
        /// Only the first matching entry is removed, so a listener added twice still runs once.
        /// Unity's RemoveListener removes every runtime entry with the same target and method.
        /// </summary>
        internal void RemoveRuntime(System.Delegate call) { _runtime.Remove(call); }

        internal System.Delegate[] Calls()
        {
            var all = new List<System.Delegate>(_persistent);
            all.AddRange(_runtime);
            return all.ToArray();
        }
    }

    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddRuntime(call); }
        public void RemoveListener(UnityAction call) { RemoveRuntime(call); }
        public void AddPersistentListener(UnityAction call) { AddPersistent(call); }

        public void Invoke()
        {
            foreach (System.Delegate d in Calls()) ((UnityAction)d)();
        }
    }

    [System.Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddRuntime(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveRuntime(call); }
        public void AddPersistentListener(UnityAction<T0> call) { AddPersistent(call); }

        public void Invoke(T0 arg0)
        {
            foreach (System.Delegate d in Calls()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
