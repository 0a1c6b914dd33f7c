// Stand-in for Unity's player loop and its clock (the engine is not available here): the host runs
// frames; each frame calls the scripts' messages, Invokes and coroutines in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {

    public static class PlayerLoop {
        internal class Invocation {
            public readonly MonoBehaviour target;
            public readonly string methodName;
            public readonly double due;

            public Invocation(MonoBehaviour target, string methodName, double due) {
                this.target = target;
                this.methodName = methodName;
                this.due = due;
            }
        }

        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frame;

        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// The method of that name taking the given parameter types (none by default).
        /// </summary>
        internal static MethodInfo Method(Type type, string name, params Type[] parameters) {
            for (; type != null; type = type.BaseType) {
                MethodInfo method = type.GetMethod(name, Any | BindingFlags.DeclaredOnly, null, parameters, null);
                if (method != null) {
                    return method;
                }
            }
            return null;
        }

        /// <summary>
        /// As in Unity, an exception in a script is logged and the loop goes on.
        /// </summary>
        internal static void Call(MethodInfo method, object target, params object[] args) {
            try {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e) {
                Debug.Log(e.InnerException);
            }
        }

        /// <summary>
        /// A Unity message: no parameter, or for the trigger messages the other collider.
        /// </summary>
        internal static void Send(Component target, string message, Collider other = null) {
            MethodInfo method = other == null ? Method(target.GetType(), message) : Method(target.GetType(), message, typeof(Collider));
            if (method != null) {
                Call(method, target, other == null ? new object[0] : new object[] { other });
            }
        }

        static IEnumerable<MonoBehaviour> Running() {
            foreach (GameObject go in GameObject.all.ToArray()) {
                foreach (Component c in go.components.ToArray()) {
                    if (c is MonoBehaviour b && !b.destroyed && b.isActiveAndEnabled) {
                        yield return b;
                    }
                }
            }
        }

        static void SendToStarted(string message) {
            foreach (MonoBehaviour b in Running()) {
                if (b.started) {
                    Send(b, message);
                }
            }
        }

        public static void RunFrame() {
            SceneManager.LoadPending();
            frame++;
            // Each frame adds exactly 1/targetFrameRate, or else 1/60, of game time; Unity
            // measures the real time between frames.
            Time.deltaTimeAsDouble = QualitySettings.vSyncCount == 0 && Application.targetFrameRate > 0 ? 1.0 / Application.targetFrameRate : 1.0 / 60;
            Time.timeAsDouble += Time.deltaTimeAsDouble;
            foreach (MonoBehaviour b in Running()) {
                if (!b.started) {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            Time.inFixedStep = true;
            // Every owed fixed step runs, with no cap; Unity limits a frame's catch-up through
            // Time.maximumDeltaTime.
            while (Time.fixedTimeAsDouble + Time.fixedDeltaTime <= Time.timeAsDouble + 1e-9) {
                Time.fixedTimeAsDouble += Time.fixedDeltaTime;
                SendToStarted("FixedUpdate");
                Physics.Step();
            }
            Time.inFixedStep = false;
            SendToStarted("Update");
            invokes.RemoveAll(i => i.target.destroyed);
            foreach (Invocation due in invokes.FindAll(i => i.due <= Time.timeAsDouble + 1e-9)) {
                invokes.Remove(due);
                MethodInfo method = Method(due.target.GetType(), due.methodName);
                if (method == null) {
                    Debug.Log("Trying to Invoke method: " + due.target.GetType().Name + "." + due.methodName + " couldn't be called.");
                }
                else {
                    Call(method, due.target);
                }
            }
            coroutines.RemoveAll(c => c.owner.destroyed);
            foreach (Coroutine c in coroutines.ToArray()) {
                if (c.ReadyToResume()) {
                    c.Step();
                }
            }
            SendToStarted("LateUpdate");
            foreach (Object obj in destroyQueue.ToArray()) {
                if (obj is GameObject go) {
                    go.DestroyNow();
                }
                else if (obj is Component c) {
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                }
                else {
                    obj.destroyed = true;
                }
            }
            destroyQueue.Clear();
        }

        public static void Run(int frames) {
            for (int i = 0; i < frames; i++) {
                RunFrame();
            }
        }

        /// <summary>
        /// Runs frames until the given seconds of game time have passed.
        /// </summary>
        public static void RunFor(float seconds) {
            double end = Time.timeAsDouble + seconds - 1e-9;
            while (Time.timeAsDouble < end) {
                RunFrame();
            }
        }
    }

    public sealed class WaitForSeconds {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public sealed class AsyncOperation {
    }

    public sealed class Coroutine {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        int pausedFrame;
        double resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool ReadyToResume() => PlayerLoop.frame > pausedFrame && Time.timeAsDouble + 1e-9 >= resumeAt;

        internal void Step() {
            PlayerLoop.coroutines.Remove(this);
            bool more;
            try {
                more = routine.MoveNext();
            }
            catch (Exception e) {
                Debug.Log(e);
                return;
            }
            if (more) {
                pausedFrame = PlayerLoop.frame;
                resumeAt = routine.Current is WaitForSeconds wait ? Time.timeAsDouble + wait.seconds : 0;
                PlayerLoop.coroutines.Add(this);
            }
        }
    }

    public static class Time {
        internal static double timeAsDouble;
        internal static double deltaTimeAsDouble;
        internal static double fixedTimeAsDouble;
        internal static bool inFixedStep;

        public static float time => (float)timeAsDouble;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : (float)deltaTimeAsDouble;
        /// <summary>
        /// Fixed at Unity's default of 0.02 and cannot be set here, unlike in Unity.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Application {
        public static int targetFrameRate { get; set; } = -1;
    }

    public static class QualitySettings {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine(message);
        }
    }
}
