// Stand-in for the Unity engine (scene load, lifecycle and player loop), not the engine: written from this game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The stand-in's own controls, for the start (boot/) and the tests. Unity has no such class.</summary>
    public static class StandIn
    {
        /// <summary>Builds a scene: fields are set inside; Awake/OnEnable run after it, in execution order.</summary>
        public static void LoadScene(Action build) => Loop.LoadScene(build);
        /// <summary>One player-loop frame of 1/60 s unscaled time.</summary>
        public static void Frame() => Loop.Frame();
        public static void Frames(int n) { for (int i = 0; i < n && !QuitRequested; i++) Loop.Frame(); }
        /// <summary>Destroys everything and clears the engine's static state, as a fresh start of the player.</summary>
        public static void Reset() => Loop.Reset();
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }
    }

    internal static class Loop
    {
        enum Hook { Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy }
        static readonly string[] HookNames = Enum.GetNames(typeof(Hook));
        static readonly Dictionary<Type, MethodInfo[]> _methods = new Dictionary<Type, MethodInfo[]>();

        static readonly List<Object> _live = new List<Object>();
        static readonly List<Component> _ordered = new List<Component>();   // components with callbacks, by (order, creation)
        static readonly List<Coroutine> _routines = new List<Coroutine>();
        static readonly List<(Object obj, double at)> _pending = new List<(Object, double)>();
        static bool _building, _dirty;
        static double _fixedAccum;
        static int _fixedCount;

        internal static IEnumerable<Object> Live => _live.Where(o => !o.destroyed);
        internal static bool IsActive(Object o) => o is GameObject g ? g.activeInHierarchy : !(o is Component c) || c.go.activeInHierarchy;

        internal static void Register(Object o) => _live.Add(o);

        static int Order(Component c)
        {
            var a = (DefaultExecutionOrder)c.GetType().GetCustomAttribute(typeof(DefaultExecutionOrder), true);
            return a != null ? a.order : 0;
        }

        internal static void Attach(GameObject g, Component c)
        {
            c.go = g;
            g.components.Add(c);
            _live.Add(c);
            c.hooks = BuildHooks(c);
            if (c.hooks.Any(h => h != null))
            {
                // Components with equal execution order keep their creation order here, while
                // Unity promises no order among scripts that share an execution order value.
                int order = Order(c), i = _ordered.Count;
                while (i > 0 && Order(_ordered[i - 1]) > order) i--;
                _ordered.Insert(i, c);
            }
            if (!_building && g.activeInHierarchy) Wake(c);
        }

        static Action[] BuildHooks(Component c)
        {
            var t = c.GetType();
            if (!_methods.TryGetValue(t, out var ms))
            {
                ms = new MethodInfo[HookNames.Length];
                for (int k = 0; k < ms.Length; k++)
                    for (var b = t; b != null && b != typeof(Component) && ms[k] == null; b = b.BaseType)
                        ms[k] = b.GetMethod(HookNames[k], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                                            null, Type.EmptyTypes, null);
                _methods[t] = ms;
            }
            var hooks = new Action[ms.Length];
            for (int k = 0; k < ms.Length; k++)
            {
                var m = ms[k];
                if (m == null) continue;
                // Any hook that returns IEnumerator runs here as a coroutine that starts anew on
                // each call, Update included. Unity accepts a coroutine for Start but reports an
                // error for Update.
                if (m.ReturnType == typeof(void)) hooks[k] = (Action)Delegate.CreateDelegate(typeof(Action), c, m);
                else if (m.ReturnType == typeof(IEnumerator) && c is MonoBehaviour mb) hooks[k] = () => mb.StartCoroutine((IEnumerator)m.Invoke(c, null));
                else hooks[k] = () => m.Invoke(c, null);
            }
            return hooks;
        }

        static void Call(Component c, Hook h)
        {
            var a = c.hooks?[(int)h];
            if (a == null) return;
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static bool IsEnabled(Component c) => !(c is Behaviour b) || b.enabled;

        static void Wake(Component c)
        {
            if (c.destroyed) return;
            if (!c.awoken) { c.awoken = true; Call(c, Hook.Awake); }
            if (!c.destroyed && !c.enabledState && IsEnabled(c) && c.go.activeInHierarchy) { c.enabledState = true; Call(c, Hook.OnEnable); }
        }

        static void Sleep(Component c)
        {
            if (c.enabledState) { c.enabledState = false; Call(c, Hook.OnDisable); }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (_building || !b.awoken || !b.go.activeInHierarchy) return;
            if (b.enabled) Wake(b); else Sleep(b);
        }

        internal static void ActivationChanged(GameObject g, bool was)
        {
            if (_building || was == g.activeInHierarchy) return;
            Walk(g, g.activeInHierarchy);
        }

        static void Walk(GameObject g, bool on)
        {
            foreach (var c in g.components.ToArray())
            {
                if (on) Wake(c);
                else { Sleep(c); StopCoroutines(c); }
            }
            foreach (var ch in g.transform.children.ToArray())
                if (ch.gameObject.activeSelf) Walk(ch.gameObject, on);
        }

        internal static void LoadScene(Action build)
        {
            _building = true;
            try { build(); }
            finally { _building = false; }
            foreach (var c in _ordered.ToArray())
                if (!c.awoken && !c.destroyed && c.go.activeInHierarchy) Wake(c);
        }

        // ------------------------------------------------------------------ destroy

        internal static void QueueDestroy(Object o, float t) => _pending.Add((o, t > 0f ? Time.timeD + t : -1));

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject g) DestroyObject(g);
            else if (o is Transform) Debug.LogError("Destroying the Transform component is not allowed.");
            else if (o is Component c) { DestroyComponent(c); c.go.components.Remove(c); }
            else o.destroyed = true;
            _dirty = true;
        }

        static void DestroyObject(GameObject g)
        {
            if (g.destroyed) return;
            foreach (var ch in g.transform.children.ToArray()) DestroyObject(ch.gameObject);
            foreach (var c in g.components.ToArray()) DestroyComponent(c);
            g.transform.parent?.children.Remove(g.transform);
            g.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            Sleep(c);
            StopCoroutines(c);
            if (c.awoken) Call(c, Hook.OnDestroy);
            c.destroyed = true;
        }

        // ------------------------------------------------------------------ coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator e)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(e);
            _routines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(Component owner)
        {
            foreach (var c in _routines) if (c.owner == (object)owner) c.done = true;
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                object y = top.Current;
                c.setFrame = Time.frameCount; c.setFixed = _fixedCount; c.waitOn = null;
                switch (y)
                {
                    case IEnumerator inner: c.stack.Push(inner); continue;
                    case WaitForSeconds w: c.kind = Coroutine.Wait.Seconds; c.until = Time.timeD + w.seconds; return;
                    case WaitForSecondsRealtime w: c.kind = Coroutine.Wait.Realtime; c.until = Time.unscaledTimeD + w.seconds; return;
                    case WaitForFixedUpdate _: c.kind = Coroutine.Wait.Fixed; return;
                    case Coroutine r: if (r.done) continue; c.kind = Coroutine.Wait.Routine; c.waitOn = r; return;
                    // Every other yielded value resumes after Update on the next frame, and that
                    // includes WaitForEndOfFrame. Unity resumes WaitForEndOfFrame at the end of
                    // the same frame, after rendering.
                    default: c.kind = Coroutine.Wait.Frame; return;
                }
            }
        }

        static void Resume(bool fixedStep)
        {
            foreach (var c in _routines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.done = true; continue; }
                bool go;
                if (fixedStep) go = c.kind == Coroutine.Wait.Fixed && c.setFixed < _fixedCount;
                else switch (c.kind)
                {
                    case Coroutine.Wait.Frame: go = c.setFrame < Time.frameCount; break;
                    case Coroutine.Wait.Seconds: go = c.setFrame < Time.frameCount && Time.timeD + 1e-6 >= c.until; break;
                    case Coroutine.Wait.Realtime: go = c.setFrame < Time.frameCount && Time.unscaledTimeD + 1e-6 >= c.until; break;
                    case Coroutine.Wait.Routine: go = c.waitOn.done; break;
                    default: go = false; break;
                }
                if (go) Step(c);
            }
            _routines.RemoveAll(c => c.done);
        }

        // ------------------------------------------------------------------ player loop

        static void Pass(Hook h)
        {
            foreach (var c in _ordered.ToArray())
            {
                if (c.destroyed || !c.started || c.hooks[(int)h] == null || !IsEnabled(c) || !c.go.activeInHierarchy) continue;
                Call(c, h);
            }
        }

        internal static void Frame()
        {
            InputSystem.InputStandIn.NextFrame();
            float dt = Time.Advance();
            AudioSource.StandInTick();

            foreach (var c in _ordered.ToArray())
            {
                if (c.destroyed || c.started || !c.awoken || !IsEnabled(c) || !c.go.activeInHierarchy) continue;
                c.started = true;
                Call(c, Hook.Start);
            }

            _fixedAccum += dt;
            // The number of fixed steps per frame has no cap here, so a large dt runs as many
            // FixedUpdate passes as fit. Unity limits them with Time.maximumDeltaTime.
            while (_fixedAccum >= Time.fixedDeltaTime - 1e-7 && Time.fixedDeltaTime > 0f)
            {
                _fixedAccum -= Time.fixedDeltaTime;
                Time.inFixed = true;
                Time.fixedTimeD += Time.fixedDeltaTime;
                Pass(Hook.FixedUpdate);
                _fixedCount++;
                Resume(true);
                Time.inFixed = false;
            }

            Pass(Hook.Update);
            Resume(false);
            Playables.PlayableDirector.StandInAdvanceAll();
            Pass(Hook.LateUpdate);
            Unity.Cinemachine.CinemachineBrain.StandInAfterLateUpdate();
            Rendering.RenderPipelineManager.StandInRender();
            GUI.StandInBeginFrame();
            Pass(Hook.OnGUI);

            // Objects queued by Destroy are removed here, after OnGUI and the render call. Unity
            // destroys them after the Update loop but before rendering.
            var due = _pending.Where(p => p.at < 0 || p.at <= Time.timeD + 1e-6).ToList();
            _pending.RemoveAll(p => due.Contains(p));
            foreach (var p in due) DestroyNow(p.obj);
            if (_dirty)
            {
                _dirty = false;
                _live.RemoveAll(o => o.destroyed);
                _ordered.RemoveAll(o => o.destroyed);
            }
        }

        internal static void Reset()
        {
            foreach (var g in _live.OfType<GameObject>().Where(g => !g.destroyed && g.transform.parent == null).ToArray())
                DestroyObject(g);
            _live.Clear(); _ordered.Clear(); _routines.Clear(); _pending.Clear();
            _fixedAccum = 0; _fixedCount = 0;
            Time.StandInReset();
            StandIn.QuitRequested = false;
            Application.StandInReset();
            foreach (var t in typeof(Loop).Assembly.GetTypes())
            {
                if (t == typeof(Time) || t == typeof(Application)) continue;
                t.GetMethod("StandInReset", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(null, null);
            }
        }
    }
}
