// Stand-in for the Unity engine: coroutine yield instructions and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // A running coroutine; also what StartCoroutine returns.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal bool done;
        internal object waitOn;
        internal double waitUntil;
        internal int yieldFrame;
        internal bool endOfFrameYield;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    // Counts unscaled frame time.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private double until = -1;

        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0)
                {
                    until = Time.unscaledTimeExact + waitTime;
                }
                bool wait = Time.unscaledTimeExact < until - 1e-6;
                if (!wait)
                {
                    until = -1;
                }
                return wait;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// This is always done here, whereas a Unity AsyncOperation reports not done until its work
        /// finishes.
        /// </summary>
        public virtual bool isDone => true;
    }
}
