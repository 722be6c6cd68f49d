// Stand-in for what the engine's player does outside the scripts: the scene, the frame loop, coroutines, input and quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        public const float FrameTime = 0.02f;
        public static string Version = "1.0.0";

        private static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        private static List<GameObject> scene = new List<GameObject>();
        private static List<Coroutine> routines = new List<Coroutine>();
        private static List<(MonoBehaviour owner, string method, double due)> invokes = new List<(MonoBehaviour, string, double)>();
        private static List<Object> pendingDestroy = new List<Object>();
        private static readonly LoopContext context = new LoopContext();
        private static HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        private static float pendingScroll;
        private static int building;
        private static bool inFrame;
        private static bool quitting;
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static float scroll;
        internal static int pendingScene = -1;

        public static bool Running { get; private set; } = true;
        public static Vector3 MousePosition { get; set; }

        public static float ScrollWheel
        {
            get => pendingScroll;
            set => pendingScroll = value;
        }

        public static void RegisterScene(int buildIndex, Action build) => builders[buildIndex] = build;

        public static void LoadScene(int buildIndex)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            pendingScene = -1;
            foreach (var go in scene.ToArray())
            {
                if (go.transform.parentT is null)
                {
                    DestroyNow(go);
                }
            }
            routines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            EventSystem.current = null;
            building++;
            try
            {
                builders[buildIndex]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                building--;
            }
            foreach (var go in scene.ToArray())
            {
                foreach (var b in Behaviours(go))
                {
                    Refresh(b);
                }
            }
        }

        public static void MakePrefab(GameObject go)
        {
            go.transform.Link(null);
            foreach (var g in Tree(go))
            {
                g.inScene = false;
                scene.Remove(g);
                foreach (var b in Behaviours(g))
                {
                    Refresh(b);
                }
            }
        }

        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            inFrame = true;
            Time.frameCount++;
            Time.unscaledTimeExact += FrameTime;
            // Every frame moves time on by the fixed FrameTime of 0.02 seconds, times timeScale
            // for game time, whereas Unity measures the real time each frame took.
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.timeExact += Time.deltaTime;
            keysDown = pendingKeys;
            pendingKeys = new HashSet<KeyCode>();
            scroll = pendingScroll;
            pendingScroll = 0;

            foreach (var b in AllBehaviours())
            {
                if (b.isOn && !b.started)
                {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator routine && b is MonoBehaviour mb)
                    {
                        StartRoutine(mb, routine);
                    }
                }
            }
            CallStarted("Update");
            context.Run();
            foreach (var inv in invokes.ToArray())
            {
                if (inv.due <= Time.timeExact + 1e-6 && invokes.Remove(inv) && Object.Alive(inv.owner))
                {
                    Call(inv.owner, inv.method);
                }
            }
            foreach (var co in routines.ToArray())
            {
                if (!co.done && !co.endOfFrameYield && co.yieldFrame < Time.frameCount && Ready(co))
                {
                    Step(co);
                }
            }
            CallStarted("LateUpdate");
            foreach (var co in routines.ToArray())
            {
                if (!co.done && co.endOfFrameYield)
                {
                    co.endOfFrameYield = false;
                    Step(co);
                }
            }
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy;
                pendingDestroy = new List<Object>();
                foreach (var o in list)
                {
                    DestroyNow(o);
                }
            }
            if (pendingScene >= 0)
            {
                LoadScene(pendingScene);
            }
            keysDown = new HashSet<KeyCode>();
            inFrame = false;
            if (quitting)
            {
                Running = false;
            }
        }

        public static void RunFor(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
            for (int i = 0; i < frames && Running; i++)
            {
                Frame();
            }
        }

        public static void PressKey(KeyCode key) => pendingKeys.Add(key);

        public static void CloseWindow() => Quit();

        internal static void Quit()
        {
            // A quit that a wantsToQuit handler refuses is cancelled: no OnApplicationQuit.
            if (Application.AskToQuit())
            {
                foreach (var b in AllBehaviours())
                {
                    Call(b, "OnApplicationQuit");
                }
                quitting = true;
                if (!inFrame)
                {
                    Running = false;
                }
            }
        }

        /// <summary>
        /// The pointer jumps from the start point straight to the end point in a single drag step,
        /// with no raycast and no drag threshold, whereas Unity's input module finds the target by
        /// raycast and sends move events as the pointer travels.
        /// </summary>
        public static void Drag(GameObject target, Vector2 to)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Vector2 start = target.transform.position;
            var data = new PointerEventData(EventSystem.current) { position = start };
            Send<IPointerEnterHandler>(target, h => h.OnPointerEnter(data));
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            Send<IBeginDragHandler>(target, h => h.OnBeginDrag(data));
            data.position = to;
            Send<IDragHandler>(target, h => h.OnDrag(data));
            Send<IEndDragHandler>(target, h => h.OnEndDrag(data));
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            Send<IPointerExitHandler>(target, h => h.OnPointerExit(data));
        }

        private static void Send<T>(GameObject target, Action<T> call)
        {
            // Events go only to the handlers on the target object itself, whereas Unity sends each
            // pointer event up the parents to the nearest object that handles it.
            foreach (var c in target.components.ToArray())
            {
                if (c is T handler && (c is not Behaviour b || b.isOn))
                {
                    try
                    {
                        call(handler);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        public static void Reset()
        {
            builders.Clear();
            scene = new List<GameObject>();
            routines = new List<Coroutine>();
            invokes.Clear();
            pendingDestroy = new List<Object>();
            context.Clear();
            pendingKeys = new HashSet<KeyCode>();
            keysDown = new HashSet<KeyCode>();
            pendingScroll = scroll = 0;
            MousePosition = default;
            building = 0;
            inFrame = quitting = false;
            pendingScene = -1;
            Running = true;
            EventSystem.current = null;
            Application.ClearHandlers();
            Time.timeExact = Time.unscaledTimeExact = 0;
            Time.deltaTime = 0;
            Time.timeScale = 1;
            Time.frameCount = 0;
            GUIUtility.systemCopyBuffer = "";
        }

        // ---- scene and lifecycle ----

        internal static void Register(GameObject go)
        {
            go.inScene = true;
            scene.Add(go);
        }

        internal static List<Transform> Roots()
        {
            var list = new List<Transform>();
            foreach (var go in scene)
            {
                if (go.transform.parentT is null)
                {
                    list.Add(go.transform);
                }
            }
            return list;
        }

        internal static List<GameObject> Tree(GameObject go)
        {
            var list = new List<GameObject> { go };
            for (int i = 0; i < list.Count; i++)
            {
                foreach (var child in list[i].transform.children)
                {
                    list.Add(child.go);
                }
            }
            return list;
        }

        private static List<Behaviour> Behaviours(GameObject go)
        {
            var list = new List<Behaviour>();
            foreach (var c in go.components)
            {
                if (c is Behaviour b)
                {
                    list.Add(b);
                }
            }
            return list;
        }

        private static List<Behaviour> AllBehaviours()
        {
            var list = new List<Behaviour>();
            foreach (var go in scene)
            {
                list.AddRange(Behaviours(go));
            }
            return list;
        }

        internal static List<Object> FindAll(Type type, bool includeInactive)
        {
            var list = new List<Object>();
            foreach (var go in scene)
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    list.Add(go);
                }
                foreach (var c in go.components)
                {
                    if (type.IsInstanceOfType(c) && !c.destroyed)
                    {
                        list.Add(c);
                    }
                }
            }
            return list;
        }

        internal static void RefreshTree(GameObject root)
        {
            foreach (var go in Tree(root))
            {
                foreach (var b in Behaviours(go))
                {
                    Refresh(b);
                }
            }
        }

        // Brings a behaviour's Awake / OnEnable / OnDisable state in line with its object.
        internal static void Refresh(Behaviour b)
        {
            if (b.destroyed || building > 0 || !b.go.inScene && !b.isOn)
            {
                return;
            }
            if (b.go.activeInHierarchy && !b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            bool on = !b.destroyed && b.enabled && b.go.activeInHierarchy;
            if (on && !b.isOn)
            {
                b.isOn = true;
                Call(b, "OnEnable");
            }
            else if (!on && b.isOn)
            {
                b.isOn = false;
                Call(b, "OnDisable");
            }
            if (!b.go.activeInHierarchy && b is MonoBehaviour mb)
            {
                StopRoutines(mb);
            }
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (Object.Alive(obj) && !pendingDestroy.Contains(obj))
            {
                pendingDestroy.Add(obj);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj))
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying a Transform is not allowed: destroy its GameObject instead.");
                return;
            }
            var gos = obj is GameObject g ? Tree(g) : new List<GameObject>();
            var dying = new List<Component>();
            if (obj is Component comp)
            {
                dying.Add(comp);
            }
            foreach (var go in gos)
            {
                dying.AddRange(go.components);
            }
            foreach (var c in dying)
            {
                if (c is Behaviour b && b.isOn)
                {
                    b.isOn = false;
                    Call(b, "OnDisable");
                }
            }
            foreach (var c in dying)
            {
                if (c is Behaviour b && b.awoken)
                {
                    Call(b, "OnDestroy");
                }
            }
            foreach (var c in dying)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb)
                {
                    StopRoutines(mb);
                    CancelInvokes(mb, null);
                }
            }
            if (obj is Component single)
            {
                single.go.components.Remove(single);
            }
            foreach (var go in gos)
            {
                go.destroyed = true;
                scene.Remove(go);
            }
            if (obj is GameObject root)
            {
                root.transform.Link(null);
            }
            obj.destroyed = true;
        }

        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        private static MethodInfo FindMethod(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out var mi))
            {
                for (var t = type; t != null && mi == null; t = t.BaseType)
                {
                    mi = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                }
                methods[(type, name)] = mi;
            }
            return mi;
        }

        // Calls the method on each enabled behaviour that has started.
        private static void CallStarted(string name)
        {
            foreach (var b in AllBehaviours())
            {
                if (b.isOn && b.started)
                {
                    Call(b, name);
                }
            }
        }

        // Calls a parameterless method by name; exceptions are logged.
        private static object Call(object target, string name)
        {
            var mi = FindMethod(target.GetType(), name);
            if (mi == null)
            {
                return null;
            }
            try
            {
                return mi.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        // ---- coroutines and Invoke ----

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            routines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopRoutine(Coroutine co)
        {
            if (co != null)
            {
                co.done = true;
                routines.Remove(co);
            }
        }

        internal static void StopRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            StopRoutine(routines.Find(c => c.owner == owner && c.root == routine));
        }

        internal static void StopRoutines(MonoBehaviour owner)
        {
            foreach (var co in routines.ToArray())
            {
                if (ReferenceEquals(co.owner, owner))
                {
                    StopRoutine(co);
                }
            }
        }

        private static bool Ready(Coroutine co)
        {
            try
            {
                switch (co.waitOn)
                {
                    case WaitForSeconds _:
                        return Time.timeExact >= co.waitUntil - 1e-6;
                    case Coroutine other:
                        return other.done;
                    case CustomYieldInstruction custom:
                        return !custom.keepWaiting;
                    case AsyncOperation op:
                        return op.isDone;
                    default:
                        return true;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                StopRoutine(co);
                return false;
            }
        }

        // Runs a coroutine up to its next yield that waits.
        private static void Step(Coroutine co)
        {
            co.waitOn = null;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopRoutine(co);
                    return;
                }
                if (co.done)
                {
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                co.yieldFrame = Time.frameCount;
                switch (y)
                {
                    case WaitForEndOfFrame _:
                        co.endOfFrameYield = true;
                        return;
                    case WaitForSeconds ws:
                        co.waitOn = ws;
                        co.waitUntil = Time.timeExact + ws.seconds;
                        return;
                    case Coroutine other:
                        if (other.done)
                        {
                            continue;
                        }
                        co.waitOn = other;
                        other.waiters.Add(co);
                        return;
                    case CustomYieldInstruction custom:
                        if (!custom.keepWaiting)
                        {
                            continue;
                        }
                        co.waitOn = custom;
                        return;
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    default:
                        co.waitOn = y;
                        return;
                }
            }
        }

        private static void Finish(Coroutine co)
        {
            co.done = true;
            routines.Remove(co);
            foreach (var waiter in co.waiters.ToArray())
            {
                if (!waiter.done && waiter.waitOn == co)
                {
                    Step(waiter);
                }
            }
            co.waiters.Clear();
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time)
        {
            invokes.Add((owner, method, Time.timeExact + time));
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
        }

        // Runs posted async continuations on the loop's thread, once per frame.
        private sealed class LoopContext : SynchronizationContext
        {
            private readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue)
                {
                    queue.Enqueue((d, state));
                }
            }

            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;

            public void Clear()
            {
                lock (queue)
                {
                    queue.Clear();
                }
            }

            public void Run()
            {
                int count;
                lock (queue)
                {
                    count = queue.Count;
                }
                for (int i = 0; i < count; i++)
                {
                    (SendOrPostCallback d, object state) item;
                    lock (queue)
                    {
                        item = queue.Dequeue();
                    }
                    try
                    {
                        item.d(item.state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
