// Stand-in for the Unity player's frame loop (the host's part of the engine): each frame runs the
// pending Starts, FixedUpdate, Update, coroutines, LateUpdate, OnGUI and end-of-frame coroutines,
// until Application.Quit() is allowed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<(Object Target, float Time)> DelayedDestroys = new List<(Object, float)>();
        private static float _fixedTimeAccumulator;

        /// <summary>Set once a quit was allowed; the loop ends after the current frame.</summary>
        public static bool HasQuit { get; internal set; }

        /// <summary>Runs frames at Application.targetFrameRate until the app quits.</summary>
        /// <param name="beforeFrame">Called on the main thread before each frame (the host's input).</param>
        public static void Run(Action beforeFrame = null)
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!HasQuit)
            {
                beforeFrame?.Invoke();
                double now = clock.Elapsed.TotalSeconds;
                RunFrame((float)(now - last));
                last = now;
                // A targetFrameRate of zero or below is paced at a fixed 60 frames a second here,
                // while in Unity the default of -1 means a rate that depends on the platform.
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double wait = (now + 1.0 / fps - clock.Elapsed.TotalSeconds) * 1000;
                if (wait > 0)
                {
                    Thread.Sleep((int)wait);
                }
            }
            DestroyAll();
        }

        public static void RunFrame(float deltaTime)
        {
            Time.BeginFrame(Math.Min(deltaTime, Time.maximumDeltaTime));
            Input.BeginFrame();
            foreach ((Object target, float _) in DelayedDestroys.Where(d => d.Time <= Time.time).ToList())
            {
                DelayedDestroys.RemoveAll(d => ReferenceEquals(d.Target, target));
                Object.Destroy(target);
            }

            foreach (Component component in LiveBehaviours(false).Where(c => !c.Started))
            {
                component.Started = true;
                Messages.Send(component, "Start", null, out object result);
                if (result is IEnumerator routine)
                {
                    StartCoroutine((MonoBehaviour)component, routine);
                }
            }

            _fixedTimeAccumulator += Time.deltaTime;
            while (_fixedTimeAccumulator >= Time.fixedDeltaTime)
            {
                _fixedTimeAccumulator -= Time.fixedDeltaTime;
                Time.InFixedStep = true;
                CallAll("FixedUpdate");
                ResumeCoroutines(y => y is WaitForFixedUpdate);
                Time.InFixedStep = false;
            }

            CallAll("Update");
            ResumeCoroutines(IsDueAfterUpdate);
            CallAll("LateUpdate");
            Rendering?.Invoke();
            // OnGUI is called once a frame here, whereas Unity calls it once for each GUI event,
            // such as layout, repaint and input events, so usually several times a frame.
            CallAll("OnGUI");
            ResumeCoroutines(y => y is WaitForEndOfFrame);
        }

        /// <summary>Hook for the cameras of the engine stand-in, run after LateUpdate.</summary>
        internal static event Action Rendering;

        /// <summary>Destroys every object and forgets every coroutine and quit, as a fresh start.</summary>
        public static void Reset()
        {
            DestroyAll();
            Coroutines.Clear();
            DelayedDestroys.Clear();
            HasQuit = false;
            Application.ResetQuit();
        }

        private static void DestroyAll()
        {
            foreach (GameObject gameObject in GameObject.All.Where(g => g.transform.parent == null).ToList())
            {
                Object.Destroy(gameObject);
            }
        }

        internal static void QuitAllowed()
        {
            foreach (Component component in GameObject.All.ToList().SelectMany(g => g.Components.ToList()))
            {
                Messages.Send(component, "OnApplicationQuit");
            }
            HasQuit = true;
        }

        private static List<Component> _sceneLoadPending;

        /// <summary>
        /// Loads a scene: objects made until the returned handle is disposed get their Awake and
        /// OnEnable only then, in the order they were made, so every scene object exists first.
        /// </summary>
        public static IDisposable LoadScene()
        {
            _sceneLoadPending = new List<Component>();
            return new SceneLoad();
        }

        private sealed class SceneLoad : IDisposable
        {
            public void Dispose()
            {
                List<Component> pending = _sceneLoadPending;
                _sceneLoadPending = null;
                foreach (Component component in pending.Where(c => !c.Destroyed && c.gameObject.activeInHierarchy))
                {
                    component.Activate();
                }
            }
        }

        internal static bool DeferActivation(Component component)
        {
            if (_sceneLoadPending == null)
            {
                return false;
            }
            if (!_sceneLoadPending.Contains(component))
            {
                _sceneLoadPending.Add(component);
            }
            return true;
        }

        internal static void DestroyLater(Object target, float delay)
        {
            DelayedDestroys.Add((target, Time.time + delay));
        }

        private static IEnumerable<Component> LiveBehaviours(bool startedOnly)
        {
            return GameObject.All.ToList()
                .Where(g => g.activeInHierarchy)
                .SelectMany(g => g.Components.ToList())
                .Where(c => c is MonoBehaviour b && b.enabled && !c.Destroyed && c.Awoken && (!startedOnly || c.Started));
        }

        private static void CallAll(string message)
        {
            foreach (Component component in LiveBehaviours(true).ToList())
            {
                if (!component.Destroyed && ((Behaviour)component).isActiveAndEnabled)
                {
                    Messages.Send(component, message);
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            var coroutine = new Coroutine(owner, routine);
            Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                Finish(coroutine);
            }
        }

        internal static void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine coroutine in Coroutines.Where(c => c.Routine == routine).ToList())
            {
                Finish(coroutine);
            }
        }

        internal static void StopCoroutinesOf(Component owner)
        {
            foreach (Coroutine coroutine in Coroutines.Where(c => ReferenceEquals(c.Owner, owner)).ToList())
            {
                Finish(coroutine);
            }
        }

        private static void Finish(Coroutine coroutine)
        {
            coroutine.Finished = true;
            Coroutines.Remove(coroutine);
        }

        private static bool IsDueAfterUpdate(Coroutine coroutine)
        {
            switch (coroutine.Waiting)
            {
                case WaitForEndOfFrame _:
                case WaitForFixedUpdate _:
                    return false;
                case Coroutine other:
                    return other.Finished;
                case WaitForSeconds _:
                    return Time.time >= coroutine.ResumeTime && coroutine.YieldFrame < Time.frameCount;
                default:
                    return coroutine.YieldFrame < Time.frameCount;
            }
        }

        private static void ResumeCoroutines(Func<object, bool> isDue)
        {
            ResumeCoroutines(c => isDue(c.Waiting));
        }

        private static void ResumeCoroutines(Func<Coroutine, bool> isDue)
        {
            foreach (Coroutine coroutine in Coroutines.ToList())
            {
                if (!coroutine.Finished && isDue(coroutine))
                {
                    Step(coroutine);
                }
            }
        }

        private static void Step(Coroutine coroutine)
        {
            while (!coroutine.Finished)
            {
                if (coroutine.Stack.Count == 0)
                {
                    Finish(coroutine);
                    return;
                }
                IEnumerator top = coroutine.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(coroutine);
                    return;
                }
                if (!moved)
                {
                    coroutine.Stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    coroutine.Stack.Push(nested);
                    continue;
                }
                coroutine.Waiting = yielded;
                coroutine.YieldFrame = Time.frameCount;
                if (yielded is WaitForSeconds wait)
                {
                    coroutine.ResumeTime = Time.time + wait.Seconds;
                }
                return;
            }
        }
    }
}
