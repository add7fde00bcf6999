// Engine stand-in: the frame loop. The engine's player loop is not here, so tests and the example step
// it themselves with a given time step. Each frame: Start for scripts that have not started, FixedUpdate
// and the physics step at the fixed time step, the trigger messages, Update, coroutines, LateUpdate,
// end-of-frame coroutines, then the objects given to Destroy are destroyed and the frame's key presses and
// releases are cleared.
// The engine leaves the order of scripts within a message open; here Start runs in the order the scripts
// awoke and the per-frame messages in the reverse order, the last script to awake first, as the engine
// commonly runs a scene's scripts. The game's frame guards were made for that order: a scene's panels are
// held beneath the objects that use them, a pop-up beneath the panel that opens it, so a panel reads a
// press before the script that opens it on that press, and a pop-up before the panel beneath it.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class EngineLoop
    {
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<Object> _destroyQueue = new List<Object>();
        static float _fixedTime;
        static bool _focusSent;

        internal static void Register(MonoBehaviour mb) { _behaviours.Add(mb); }
        internal static void Unregister(MonoBehaviour mb) { _behaviours.Remove(mb); }
        internal static void QueueDestroy(Object obj) { if (!_destroyQueue.Contains(obj)) _destroyQueue.Add(obj); }

        /// <summary>Runs one frame of <paramref name="deltaTime"/> seconds.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            if (!_focusSent)
            {
                _focusSent = true;
                SetFocus(true);
            }
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (!mb.IsRunning || mb.Started) continue;
                mb.Started = true;
                if (mb.Send("Start") is System.Collections.IEnumerator routine) mb.StartCoroutine(routine);
            }
            while (_fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                _fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                SendAll("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Time.deltaTime = deltaTime;
            }
            Physics.SendTriggers();
            SendAll("Update");
            foreach (MonoBehaviour mb in _behaviours.ToArray())
                foreach (Coroutine c in mb.Coroutines.ToArray())
                    if (!c.Done && c.ReadyAfterUpdate) c.Advance();
            SendAll("LateUpdate");
            foreach (MonoBehaviour mb in _behaviours.ToArray())
                foreach (Coroutine c in mb.Coroutines.ToArray())
                    if (!c.Done && c.WaitsForEndOfFrame) c.Advance();
            foreach (Object obj in _destroyQueue.ToArray()) Object.DestroyImmediate(obj);
            _destroyQueue.Clear();
            Input.EndFrame();
        }

        /// <summary>Runs frames of <paramref name="deltaTime"/> seconds until <paramref name="seconds"/> have passed.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0; t < seconds - 1e-5f; t += deltaTime) Step(deltaTime);
        }

        static void SendAll(string message)
        {
            MonoBehaviour[] behaviours = _behaviours.ToArray();
            System.Array.Reverse(behaviours);
            foreach (MonoBehaviour mb in behaviours)
                if (mb.IsRunning && mb.Started && mb.HasMessage(message)) mb.Send(message);
        }

        /// <summary>The application gains or loses focus: OnApplicationFocus to every active script.</summary>
        public static void SetFocus(bool focus)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
                if (mb.IsRunning) mb.Send("OnApplicationFocus", focus);
        }

        /// <summary>Destroys every object and starts time, input and scenes afresh.</summary>
        public static void Reset()
        {
            GameObject.DestroyAll();
            _behaviours.Clear();
            _destroyQueue.Clear();
            Time.time = 0;
            Time.deltaTime = 0;
            Time.frameCount = 0;
            Time.fixedDeltaTime = 0.02f;
            _fixedTime = 0;
            _focusSent = false;
            Input.Reset();
            Screen.Reset();
            SceneManagement.SceneManager.Reset();
        }
    }
}
