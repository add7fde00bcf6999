/*
 * Wraps the ParticleSystem on this object together with dependent Particles, which Init and Stop
 * also reach. Init caches the main module and the starting colour. SetColor multiplies that cached
 * colour instead of replacing it. Stop can shorten the life of live particles before stopping the
 * system, so they fade out sooner instead of living their full span.
 */
using UnityEngine;

public class Particles : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Size of the GetParticles buffer. Only the first 100 live particles are read and shortened.
    /// </summary>
    private const int _particlesCount_Max = 100;

    [SerializeField] private Particles[] _dependentParticles;
    [SerializeField] private bool _isFadingOutOnStop;

    private Transform _transform;
    private ParticleSystem _particles;

    private ParticleSystem.Particle[] _particlesArray;

    private ParticleSystem.MainModule _mainModule;

    private Color _startColor;

    // For _isFadingOutOnStop = true
    [Space(10)]
    [SerializeField] private float _fadeOutLifetimePercent = 0.75f;

    #endregion

    #region PublicFunctions

    public void Init()
    {
        _transform = transform;
        _particles = GetComponent<ParticleSystem>();

        _particlesArray = new ParticleSystem.Particle[_particlesCount_Max];

        for (int i = 0; i < _dependentParticles.Length; i++)
        {
            _dependentParticles[i].Init();
        }

        // The base colour is read once, so repeated SetColor calls do not compound. For example,
        // two calls with half grey both give half the base colour.
        _startColor = _particles.main.startColor.color;
        _mainModule = _particles.main;
    }

    public void SetParent(Transform p)
    {
        // Returns quietly if Init has not run yet.
        if (_transform == null)
        {
            return;
        }

        _transform.parent = p;
        // Scale is set back to one after reparenting.
        _transform.localScale = Vector3.one;
    }

    public void SetColor(Color multiplyCol)
    {
        _mainModule.startColor = new ParticleSystem.MinMaxGradient(_startColor * multiplyCol);
    }

    public void SetPosition(Vector3 pos)
    {
        _transform.position = pos;
    }

    public void SetForward(Vector3 forward)
    {
        _transform.forward = forward;
    }

    public void SetUp(Vector3 up)
    {
        _transform.up = up;
    }

    public void SetRadius(float radius)
    {
        var shape = _particles.shape;
        shape.radius = radius;
    }

    public void Play()
    {
        // Stopping and clearing first makes Play restart from empty even when the system is
        // already playing.
        _particles.Stop();
        _particles.Clear();
        _particles.Play();
    }

    public void Stop()
    {
        for (int i = 0; i < _dependentParticles.Length; i++)
        {
            _dependentParticles[i].Stop();
        }

        // Dependents are stopped even when this system was never initialised.
        if (_particles == null)
        {
            return;
        }

        if (_isFadingOutOnStop)
        {
            int count = _particles.GetParticles(_particlesArray);

            for (int i = 0; i < count; i++)
            {
                // Any particle with more than 1 minus the percent of its life left is cut to that
                // fraction. For example, with 0.75 and a start lifetime of 4 seconds the cap is 1
                // second: a particle with 3 seconds left drops to 1, while one with 0.5 seconds
                // left is untouched.
                if (_particlesArray[i].remainingLifetime / _particlesArray[i].startLifetime > 1f - _fadeOutLifetimePercent)
                {
                    _particlesArray[i].remainingLifetime = _particlesArray[i].startLifetime * (1f - _fadeOutLifetimePercent);
                }
            }

            _particles.SetParticles(_particlesArray, count);
        }

        _particles.Stop();
    }

    #endregion
}
