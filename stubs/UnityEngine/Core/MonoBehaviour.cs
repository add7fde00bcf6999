// Engine stand-in: MonoBehaviour. The engine's messages (Awake, OnEnable, Start, Update, FixedUpdate,
// LateUpdate, OnDisable, OnDestroy, OnApplicationFocus, OnTriggerEnter/Exit) are found by name, public or
// not, and sent in the engine's order by EngineLoop and Physics; an exception in one script's message is
// logged and the rest go on.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> _messages = new ConcurrentDictionary<(Type, string), MethodInfo>();

        internal bool Awoken, EnableSent, Started;
        internal readonly List<Coroutine> Coroutines = new List<Coroutine>();

        internal static MethodInfo FindMessage(Type type, string message)
        {
            return _messages.GetOrAdd((type, message), key =>
            {
                for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == key.Item2 && !m.IsAbstract && m.GetParameters().Length == (key.Item2 is "OnApplicationFocus" or "OnTriggerEnter" or "OnTriggerExit" ? 1 : 0)) return m;
                }
                return null;
            });
        }

        internal bool HasMessage(string message) { return FindMessage(GetType(), message) != null; }

        /// <summary>Sends a message if the script has it; an exception is logged, as the engine does.</summary>
        internal object Send(string message, params object[] args)
        {
            MethodInfo m = FindMessage(GetType(), message);
            if (m == null) return null;
            try
            {
                return m.Invoke(this, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal void OnBecameActive()
        {
            if (_destroyed) return;
            if (!Awoken)
            {
                Awoken = true;
                EngineLoop.Register(this);
                Send("Awake");
                if (_destroyed || !gameObject.activeInHierarchy) return;
            }
            if (enabled && !EnableSent)
            {
                EnableSent = true;
                Send("OnEnable");
            }
        }

        internal void OnBecameInactive()
        {
            StopAllCoroutines();
            if (EnableSent)
            {
                EnableSent = false;
                Send("OnDisable");
            }
        }

        internal void OnEnabledChanged()
        {
            if (!Awoken || !gameObject.activeInHierarchy) return;
            if (enabled && !EnableSent)
            {
                EnableSent = true;
                Send("OnEnable");
            }
            else if (!enabled && EnableSent)
            {
                EnableSent = false;
                Send("OnDisable");
            }
        }

        internal void OnDestroying()
        {
            if (EnableSent)
            {
                EnableSent = false;
                Send("OnDisable");
            }
            StopAllCoroutines();
            if (Awoken) Send("OnDestroy");
            EngineLoop.Unregister(this);
        }

        /// <summary>Whether the loop sends this script its per-frame messages.</summary>
        internal bool IsRunning { get { return !_destroyed && Awoken && enabled && gameObject.activeInHierarchy; } }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine);
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                // The Coroutine made above is returned here, though it never runs. Unity returns
                // null after logging this error.
                return c;
            }
            Coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Done = true;
            Coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Coroutines.ToArray())
                if (c.Routine == routine) StopCoroutine(c);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Coroutines) c.Done = true;
            Coroutines.Clear();
        }

        public static void print(object message) { Debug.Log(message); }
    }
}
