/*
 * Holds inspector-configured emotion animations and looks them up by particle type. Init builds a
 * map from each type's integer value to its array index, and GetEmotionData uses that map. Each
 * animation channel returns a curve-scaled value for an elapsed time.
 */
using UnityEngine;
using System.Collections.Generic;

public class EmotionManager : MonoBehaviour
{
    public static EmotionManager instance;

	[SerializeField]
	[ArrayElementTitle("Type")]
	public Emotion[] Emotions;

	private Dictionary<int, int> _emotionIds;

	public void Init()
	{

        instance = this;

		// Init must run before GetEmotionData, and two entries with the same Type make Add throw.
		_emotionIds = new Dictionary<int, int>(Emotions.Length);

		for(int i = 0; i < Emotions.Length; i++)
			_emotionIds.Add((int)Emotions[i].Type, i);

	}

	public Emotion GetEmotionData(int emoId)
	{
		// An id with no entry throws KeyNotFoundException.
		return Emotions[_emotionIds[emoId]];
	}

	#region CLASSES

	[System.Serializable]
	public class Emotion
	{

		public ParticleManager.ParticleType Type;

		public AnimationData_Zero PositionX;
		public AnimationData_Zero PositionY;
		public AnimationData_Zero RotationZ;
		public AnimationData_One ScaleX;
		public AnimationData_One ScaleY;

		[System.Serializable]
		public class AnimationData
		{
			public AnimationCurve Curve;
			public float Time;

			protected float _value;
			protected float _t;

			public virtual float GetCurrentValue(float time)
			{
				return _value;
			}

		}

		[System.Serializable]
		public class AnimationData_Zero : AnimationData
		{

			public float Value;

			public override float GetCurrentValue(float time)
			{

				_value = Value;

				if(Time == 0)
					return _value;

				// Elapsed time becomes a progress value clamped at 1: with Value 2, Time 0.5 and
				// time 0.25, t is 0.5 and the result is 2 times the curve at 0.5.
				_t = time / Time;

				if(_t >= 1)
					_t = 1;

				return _value * Curve.Evaluate(_t);
			}
		}

		[System.Serializable]
		public class AnimationData_One : AnimationData
		{

			public float Value = 1;

			public override float GetCurrentValue(float time)
			{

				_value = Value;

				if(Time == 0)
					return _value;

				_t = time / Time;

				if(_t >= 1)
					_t = 1;

				return 1 + _value * Curve.Evaluate(_t);
			}
		}

	}

	#endregion
}
