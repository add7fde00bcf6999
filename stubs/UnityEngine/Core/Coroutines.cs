// Engine stand-in: coroutines and the yield instructions the game uses (null, WaitForSeconds,
// WaitForEndOfFrame, AsyncOperation, a nested IEnumerator and another Coroutine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always done in this stub, so a yielded operation never holds a coroutine back; in Unity
        /// isDone stays false until the operation finishes.
        /// </summary>
        internal virtual bool IsDone { get { return true; } }
        public bool isDone { get { return IsDone; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool Done;
        object _wait;
        float _resumeAt;
        int _waitFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
            _stack.Push(routine);
        }

        internal bool WaitsForEndOfFrame { get { return _wait is WaitForEndOfFrame; } }

        /// <summary>Whether the coroutine resumes in the pass after Update of this frame.</summary>
        internal bool ReadyAfterUpdate
        {
            get
            {
                if (_wait is WaitForEndOfFrame || _waitFrame >= Time.frameCount) return false;
                if (_wait is WaitForSeconds) return Time.time >= _resumeAt;
                if (_wait is AsyncOperation op) return op.isDone;
                if (_wait is Coroutine c) return c.Done;
                return true;
            }
        }

        internal void Advance()
        {
            while (!Done)
            {
                IEnumerator top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (Done) return;
                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0)
                    {
                        Finish();
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _wait = y;
                _waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) _resumeAt = Time.time + w.Seconds;
                return;
            }
        }

        void Finish()
        {
            Done = true;
            Owner.Coroutines.Remove(this);
        }
    }
}
