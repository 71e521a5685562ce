// Stand-in for UnityEngine's MonoBehaviour and coroutines (the engine is not rebuilt): lifecycle messages found by reflection, as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool _awoken, _started, _live;
        internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

        // The most derived parameterless instance method of that name, public or not.
        internal static MethodInfo Message(Type type, string name)
        {
            lock (Messages)
            {
                if (Messages.TryGetValue((type, name), out var m)) return m;
                for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                return Messages[(type, name)] = m;
            }
        }

        internal object Send(string message)
        {
            var m = Message(GetType(), message);
            if (m == null) return null;
            try { return m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, this); }
            return null;
        }

        // Awake on first activation, then OnEnable/OnDisable whenever "enabled and active in hierarchy" changes.
        internal void Refresh()
        {
            if (_destroyed || gameObject == null) return;
            bool active = gameObject.activeInHierarchy;
            if (active && !_awoken)
            {
                _awoken = true;
                PlayerLoop.Behaviours.Add(this);
                Send("Awake");
                if (_destroyed) return;
                active = gameObject.activeInHierarchy;
            }
            bool live = active && enabled;
            if (live == _live) return;
            _live = live;
            if (!active) StopAllCoroutines();
            Send(live ? "OnEnable" : "OnDisable");
        }
        internal override void OnEnabledChanged() { Refresh(); }

        internal override void DestroyNow()
        {
            if (_destroyed) return;
            if (_live) { _live = false; Send("OnDisable"); }
            StopAllCoroutines();
            if (_awoken) Send("OnDestroy");
            base.DestroyNow();
        }

        internal void RunStart()
        {
            _started = true;
            if (Send("Start") is IEnumerator e) StartCoroutine(e);
        }

        /// <summary>
        /// Unlike Unity, which refuses to start a coroutine on an inactive GameObject and logs an
        /// error, this stub starts it whatever the object's state.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            _coroutines.Add(c);
            c.Step(); // runs to its first yield at once, as the engine does
            return c;
        }
        /// <summary>
        /// A name with no matching parameterless method throws a NullReferenceException in this
        /// stub, where Unity logs that the coroutine could not be started.
        /// </summary>
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine((IEnumerator)Message(GetType(), methodName).Invoke(this, null)); }
        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in _coroutines.ToArray()) if (c.Root == routine) c.Stop(); }
        /// <summary>
        /// Here any running coroutine whose iterator method has this name is stopped, including
        /// those started from an IEnumerator; Unity stops only the ones that were started by name.
        /// </summary>
        public void StopCoroutine(string methodName) { foreach (var c in _coroutines.ToArray()) if (c.Method == methodName) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in _coroutines.ToArray()) c.Stop(); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress is only ever 0 or 1 in this stub, while Unity reports fractional values as the
        /// operation loads.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    // A running coroutine: a stack of iterators (a yielded IEnumerator runs nested) and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour _owner;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal readonly IEnumerator Root;
        internal readonly string Method;
        object _wait;
        float _resumeAt;
        int _frame;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            Root = routine;
            Method = routine.GetType().Name.Split('>')[0].TrimStart('<');
            _stack.Push(routine);
        }

        internal bool AtEndOfFrame { get { return _wait is WaitForEndOfFrame; } }

        internal bool Ready
        {
            get
            {
                if (Time.frameCount <= _frame && !AtEndOfFrame) return false; // resumes on a later frame
                if (_wait is WaitForSeconds) return Time.time >= _resumeAt;
                if (_wait is Coroutine c) return c.Done;
                if (_wait is AsyncOperation op) return op.isDone;
                return true;
            }
        }

        internal void Stop()
        {
            Done = true;
            _owner._coroutines.Remove(this);
        }

        internal void Step()
        {
            _wait = null;
            _frame = Time.frameCount;
            while (!Done)
            {
                var top = _stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, _owner); Stop(); return; }
                if (Done) return;
                if (!more)
                {
                    _stack.Pop();
                    if (_stack.Count == 0) { Stop(); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { _stack.Push(nested); continue; }
                _wait = y;
                if (y is WaitForSeconds w) _resumeAt = Time.time + w.Seconds;
                return;
            }
        }
    }
}
