// Stand-in for UnityEngine's ParticleSystem (the engine is not rebuilt): emission and particle lifetime followed by game time, no particle is drawn.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    /// <summary>State advances lazily: every call first brings it up to the current game time.
    /// Particles live while it emits and for startLifetime after the last emission.</summary>
    public class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }
            public Color color { get; set; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        /// <summary>A handle on the system's settings: writes through a copy reach the system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            /// <summary>
            /// Unity logs an error when the duration is set while the system is playing; this stub
            /// accepts the new value at any time.
            /// </summary>
            public float duration { get { return _ps._duration; } set { _ps.Sync(); _ps._duration = value; } }
            public bool loop { get { return _ps._loop; } set { _ps.Sync(); _ps._loop = value; } }
            public bool playOnAwake { get { return _ps._playOnAwake; } set { _ps._playOnAwake = value; } }
            public MinMaxGradient startColor { get { return _ps._startColor; } set { _ps._startColor = value; } }
            public MinMaxCurve startLifetime { get { return _ps._lifetime; } set { _ps.Sync(); _ps._lifetime = value; } }
            public float simulationSpeed { get { return _ps._speed; } set { _ps.Sync(); _ps._speed = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get { return _ps._emission; } set { _ps.Sync(); _ps._emission = value; } }
        }

        float _duration = 5f, _speed = 1f, _time, _lastEmit, _synced = Time.time;
        MinMaxCurve _lifetime = 5f;
        MinMaxGradient _startColor = Color.white;
        bool _loop = true, _playOnAwake = true, _emission = true, _stopping, _paused, _emitted;
        /// <summary>
        /// The playOnAwake flag is only stored: a new system plays at once whatever it holds,
        /// whereas in Unity false keeps the system stopped until Play is called.
        /// </summary>
        bool _playing = true; // playOnAwake: a new system starts at once

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public bool isPlaying { get { Sync(); return _playing && !_paused; } }
        public bool isPaused { get { Sync(); return _paused; } }
        public bool isStopped { get { Sync(); return !_playing; } }
        public bool isEmitting { get { Sync(); return Emitting; } }
        public float time { get { Sync(); return _loop && _duration > 0f ? _time % _duration : Math.Min(_time, _duration); } }

        bool Emitting { get { return _playing && !_stopping && _emission && (_loop || _time < _duration); } }
        bool HasParticles { get { return _emitted && _time - _lastEmit < _lifetime.constant; } }

        void Sync()
        {
            // Game time is counted here whether or not the GameObject is active, while Unity
            // simulates only systems in active objects.
            float dt = (Time.time - _synced) * _speed;
            _synced = Time.time;
            if (_playing && !_paused && dt > 0f) Step(dt);
        }
        void Step(float dt)
        {
            if (Emitting) { _lastEmit = _loop ? _time + dt : Math.Min(_time + dt, _duration); _emitted = true; }
            _time += dt;
            if (!Emitting && !HasParticles) _playing = false;
        }

        ParticleSystem[] Family(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Family(withChildren))
            {
                ps.Sync();
                if (!ps._playing) { ps._time = 0f; ps._emitted = false; }
                ps._playing = true;
                ps._stopping = ps._paused = false;
            }
        }
        public void Pause(bool withChildren = true) { foreach (var ps in Family(withChildren)) { ps.Sync(); ps._paused = ps._playing; } }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in Family(withChildren))
            {
                ps.Sync();
                ps._stopping = true;
                ps._paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps._emitted = false;
                if (!ps.HasParticles) ps._playing = false;
            }
        }
        public void Clear(bool withChildren = true) { foreach (var ps in Family(withChildren)) { ps.Sync(); ps._emitted = false; } }
        public bool IsAlive(bool withChildren = true)
        {
            return Family(withChildren).Any(ps => { ps.Sync(); return ps.Emitting || ps.HasParticles; });
        }
    }
}
