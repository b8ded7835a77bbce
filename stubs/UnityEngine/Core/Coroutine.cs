// Stand-in for Unity's coroutines and their yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        int resumeFrame;
        float resumeTime;
        internal bool finished;
        internal IEnumerator Root { get; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            Root = routine;
            stack.Push(routine);
            Engine.coroutines.Add(this);
        }

        internal void Stop()
        {
            finished = true;
            owner.coroutines.Remove(this);
            Engine.coroutines.Remove(this);
        }

        internal bool Ready(bool endOfFrame)
        {
            if (finished) return false;
            if (wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount < resumeFrame) return false;
            return wait switch
            {
                WaitForSeconds w => Time.time >= resumeTime,
                Coroutine c => c.finished,
                AsyncOperation op => op.isDone,
                CustomYieldInstruction y => !y.keepWaiting,
                _ => true,
            };
        }

        internal void Step()
        {
            while (!finished)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                wait = top.Current;
                if (wait is IEnumerator nested && wait is not CustomYieldInstruction) { stack.Push(nested); continue; }
                resumeFrame = Time.frameCount + 1;
                if (wait is WaitForSeconds ws) resumeTime = Time.time + ws.seconds;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    /// <summary>
    /// This stub offers only isDone and progress, without Unity's completed event,
    /// allowSceneActivation or priority.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; protected internal set; }
        public virtual float progress { get; protected internal set; }
    }
}
