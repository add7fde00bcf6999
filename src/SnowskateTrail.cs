/*
 * Controls a group of snow-trail particle systems as a single unit. It plays and stops them
 * together, and can mirror their z velocity over lifetime each time the skater reverses direction.
 */
using UnityEngine;

public class SnowskateTrail : MonoBehaviour
{
	[SerializeField]
	private ParticleSystem[] _snowTrails;
	/// <summary>
	/// Filled in Awake with one module per trail, in the same order as _snowTrails. Writing a
	/// property through a module handle changes its particle system.
	/// </summary>
	private ParticleSystem.VelocityOverLifetimeModule[] _velModules;
	private float _velocityMultiplier = 1;
	private ParticleSystem.MinMaxCurve _curve;

	private void Awake()
	{
		_velModules = new ParticleSystem.VelocityOverLifetimeModule[_snowTrails.Length];
		for (int i = 0; i < _velModules.Length; i++)
		{
			_velModules[i] = _snowTrails[i].velocityOverLifetime;
		}
	}

	public void Play()
	{
		for (int i = 0; i < _snowTrails.Length; i++)
		{
			_snowTrails[i].Play();
		}
	}

	public void Stop()
	{
		for (int i = 0; i < _snowTrails.Length; i++)
		{
			_snowTrails[i].Stop();
		}
	}

	public void RevertVelocity()
	{
		for (int i = 0; i < _snowTrails.Length; i++)
		{
			// Reads the z curve, negates both constants and writes the curve back. For example, a
			// range of 1..3 becomes -1..-3.
			_curve = _velModules[i].z;
			_curve.constantMin *= -1;
			_curve.constantMax *= -1;
			_velModules[i].z = _curve;
		}
	}
}
