// Stand-in for Unity's yield instructions and async operations; Engine steps them in its frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // As in Unity: an IEnumerator that keeps a coroutine waiting while keepWaiting is true.
    public abstract class CustomYieldInstruction : IEnumerator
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

        public virtual void Reset()
        {
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool done;

        public bool isDone
        {
            get { return done; }
        }

        public float progress
        {
            // Progress only jumps from 0 to 1 in this stub, whereas Unity reports values in
            // between.
            get { return done ? 1f : 0f; }
        }

        public bool allowSceneActivation { get; set; } = true;

        /// <summary>
        /// A plain event here: a handler added after Complete is never called, whereas Unity calls
        /// a handler added after completion at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            done = true;
            completed?.Invoke(this);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object loaded;

        public Object asset
        {
            get { return loaded; }
        }
    }

    // A running coroutine: a stack of nested IEnumerators and what the top one waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal bool endOfFrame;
        internal bool done;
        internal int lastStepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready
        {
            get
            {
                if (waitingFor is AsyncOperation op)
                {
                    return op.isDone;
                }
                if (waitingFor is Coroutine co)
                {
                    return co.done;
                }
                return true;
            }
        }

        // Runs until the next yield that has to wait.
        internal void Step()
        {
            lastStepFrame = Time.frameCount;
            waitingFor = null;
            endOfFrame = false;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Engine.ReportException(e);
                    done = true;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    done = stack.Count == 0;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (current is WaitForEndOfFrame)
                {
                    endOfFrame = true;
                }
                else if (current is AsyncOperation || current is Coroutine)
                {
                    waitingFor = current;
                }
                return;
            }
        }
    }
}
