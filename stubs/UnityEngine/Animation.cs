// Stand-in for UnityEngine's legacy Animation, AnimationState and AnimationClip (the engine is not rebuilt): clip states advanced by game time, no pose is computed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }
    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }

    public class AnimationClip : Object
    {
        public AnimationClip() { name = ""; }
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; } = true;
        public bool empty { get { return length <= 0f; } }
    }

    /// <summary>A handle on engine-owned data: false (and == null) once that data is gone.</summary>
    public class TrackedReference
    {
        internal virtual bool Gone { get { return false; } }
        public static implicit operator bool(TrackedReference r) { return (object)r != null && !r.Gone; }
        public static bool operator ==(TrackedReference a, TrackedReference b)
        {
            bool an = !a, bn = !b;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(TrackedReference a, TrackedReference b) { return !(a == b); }
        public override bool Equals(object o) { return o is TrackedReference r && this == r; }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    /// <summary>Gone once its clip is removed or its Animation destroyed.</summary>
    public class AnimationState : TrackedReference
    {
        internal float _target, _fadeSpeed;
        internal bool _stopWhenFaded, _removed;
        readonly Animation _owner;

        internal AnimationState(Animation owner, AnimationClip clip, string name) { _owner = owner; this.clip = clip; this.name = name; }
        internal override bool Gone { get { return _removed || _owner == null; } }

        public AnimationClip clip { get; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; }
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        public float length { get { return clip.length; } }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
        public float normalizedSpeed { get { return length > 0f ? speed / length : 0f; } set { speed = value * length; } }

        internal void Fade(float target, float seconds, bool stop = false)
        {
            _target = target;
            _stopWhenFaded = stop;
            _fadeSpeed = seconds <= 0f ? float.PositiveInfinity : 1f / seconds;
            if (float.IsPositiveInfinity(_fadeSpeed)) weight = target;
        }
    }

    /// <summary>States advance lazily: every call first brings them up to the current game time.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> _states = new List<AnimationState>();
        readonly List<(AnimationState state, float fade)> _queue = new List<(AnimationState, float)>();
        float _synced = Time.time;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        /// <summary>
        /// animatePhysics and cullingType are stored but change nothing in this stub, while in
        /// Unity they pick the update loop and the culling.
        /// </summary>
        public bool animatePhysics { get; set; }
        public AnimationCullingType cullingType { get; set; }
        public WrapMode wrapMode { get; set; }

        public AnimationState this[string name] { get { Sync(); return _states.FirstOrDefault(s => s.name == name); } }
        public IEnumerator GetEnumerator() { Sync(); return _states.ToArray().GetEnumerator(); }
        public int GetClipCount() { return _states.Count; }
        public AnimationClip GetClip(string name) { return this[name]?.clip; }
        public bool isPlaying { get { Sync(); return _states.Any(s => s.enabled); } }
        public bool IsPlaying(string name) { var s = this[name]; return s != null && s.enabled; }

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            _states.Add(new AnimationState(this, clip, newName) { wrapMode = clip.wrapMode != WrapMode.Default ? clip.wrapMode : wrapMode });
        }
        /// <summary>The clips listed under the component in the editor (its serialized m_Animations), as a prefab's layout sets them.</summary>
        AnimationClip[] m_Animations { get { return _states.Select(s => s.clip).ToArray(); } set { foreach (var c in value) AddClip(c, c.name); } }
        public void RemoveClip(string clipName) { foreach (var s in _states.Where(s => s.name == clipName).ToArray()) { s._removed = true; _states.Remove(s); } }

        public bool Play(PlayMode mode = PlayMode.StopSameLayer) { return clip != null && Play(clip.name, mode); }
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            var s = Start(animation, mode);
            if (s == null) return false;
            s.Fade(1f, 0f);
            return true;
        }

        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
        {
            var s = this[animation];
            if (s == null) return;
            foreach (var o in Others(s, mode)) if (fadeLength > 0f) o.Fade(0f, fadeLength, true); else Halt(o);
            if (!s.enabled) { s.enabled = true; s.weight = 0f; }
            s.Fade(1f, fadeLength);
        }

        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f)
        {
            var s = this[animation];
            if (s == null) return;
            s.enabled = true;
            s.Fade(targetWeight, fadeLength);
        }

        /// <summary>PlayNow starts at once; CompleteOthers waits until nothing else plays.</summary>
        public AnimationState CrossFadeQueued(string animation, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer)
        {
            var s = this[animation];
            if (s == null) return null;
            if (queue == QueueMode.PlayNow || !isPlaying) CrossFade(animation, fadeLength, mode);
            else _queue.Add((s, fadeLength));
            // This is the clip's own state, whereas Unity hands back a queued copy of it.
            return s;
        }

        public void Stop() { Sync(); _queue.Clear(); foreach (var s in _states) Halt(s); }
        public void Stop(string name) { var s = this[name]; if (s != null) Halt(s); }
        /// <summary>
        /// This only advances the states, because the stub computes no pose, while Unity's Sample
        /// also applies the pose to the transforms.
        /// </summary>
        public void Sample() { Sync(); }

        AnimationState Start(string name, PlayMode mode)
        {
            var s = this[name];
            if (s == null) { Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!"); return null; }
            foreach (var o in Others(s, mode)) Halt(o);
            s.enabled = true;
            return s;
        }
        IEnumerable<AnimationState> Others(AnimationState s, PlayMode mode)
        {
            return _states.Where(o => o != s && o.enabled && (mode == PlayMode.StopAll || o.layer == s.layer)).ToArray();
        }
        static void Halt(AnimationState s) { s.enabled = false; s.time = 0f; s.weight = 0f; s._stopWhenFaded = false; }

        /// <summary>
        /// State time moves on only when a member of this component is called, and no
        /// AnimationEvents ever fire, while Unity advances every frame and fires clip events.
        /// </summary>
        void Sync()
        {
            float dt = Time.time - _synced;
            _synced = Time.time;
            if (dt <= 0f || !enabled) return;
            foreach (var s in _states.Where(s => s.enabled).ToArray())
            {
                s.time += dt * s.speed;
                if (s.weight != s._target)
                    s.weight = s.weight < s._target ? Math.Min(s._target, s.weight + dt * s._fadeSpeed) : Math.Max(s._target, s.weight - dt * s._fadeSpeed);
                bool once = s.wrapMode == WrapMode.Once || s.wrapMode == WrapMode.Default;
                if ((once && (s.speed > 0f ? s.time >= s.length : s.speed < 0f && s.time <= 0f)) || (s._stopWhenFaded && s.weight <= 0f)) Halt(s);
            }
            if (_queue.Count > 0 && !_states.Any(s => s.enabled))
            {
                var next = _queue[0];
                _queue.RemoveAt(0);
                CrossFade(next.state.name, next.fade);
            }
        }
    }
}
