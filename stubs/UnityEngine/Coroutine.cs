// Stand-in for the Unity engine: coroutine handles and the yield instructions.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Waiting;
        internal float ResumeTime;
        internal int YieldFrame;
        internal bool Finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
            Stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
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

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _until;

        /// <summary>
        /// Unlike Unity, whose wait starts when the instance is first polled and starts again after
        /// it ends, this stub counts from construction, so a reused instance stops waiting at once.
        /// </summary>
        public WaitForSecondsRealtime(float time)
        {
            _until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting => Time.realtimeSinceStartup < _until;
    }
}
