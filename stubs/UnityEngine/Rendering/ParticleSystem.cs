// Engine stand-in: ParticleSystem, a component that keeps its module settings and the particles set on
// it and simulates nothing. The modules are small structs that read and write the system they came
// from, as in the engine, so a module copy kept by the game still changes the system.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [SerializeField] MinMaxGradient _startColor = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
        [SerializeField] float _shapeRadius = 1f;
        [SerializeField] MinMaxCurve _velocityZ;
        readonly List<Particle> _particles = new List<Particle>();
        [System.NonSerialized] bool _isPlaying;

        public ParticleSystem() { }

        public MainModule main { get { return new MainModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        public bool isPlaying { get { return _isPlaying; } }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { _isPlaying = true; }
        public void Stop() { _isPlaying = false; }
        public void Clear() { _particles.Clear(); }

        /// <summary>Copies the live particles into the array and returns how many were copied.</summary>
        public int GetParticles(Particle[] particles)
        {
            int count = System.Math.Min(particles.Length, _particles.Count);
            for (int i = 0; i < count; i++) particles[i] = _particles[i];
            return count;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            _particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++) _particles.Add(particles[i]);
        }

        public struct MainModule
        {
            readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }
            public MinMaxGradient startColor { get { return _system._startColor; } set { _system._startColor = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem _system;
            internal ShapeModule(ParticleSystem system) { _system = system; }
            public float radius { get { return _system._shapeRadius; } set { _system._shapeRadius = value; } }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem _system;
            internal VelocityOverLifetimeModule(ParticleSystem system) { _system = system; }
            public MinMaxCurve z { get { return _system._velocityZ; } set { _system._velocityZ = value; } }
        }

        public struct MinMaxCurve
        {
            public float constantMin { get; set; }
            public float constantMax { get; set; }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }
            public Color color { get; set; }
        }

        public struct Particle
        {
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
        }
    }
}
