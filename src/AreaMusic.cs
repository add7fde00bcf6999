/*
 * Computes a music volume for a world position from three layers, checked in order. A point inside
 * any dead zone gives 0. Otherwise the first fade zone containing the point gives its curve value
 * along one axis. Otherwise the volume is the product of three per-axis curves, each fed the
 * distance from _transform divided by that axis's extent. Gizmos draw all three shapes when
 * AreaManager's music toggle is on.
 */
using System;
using UnityEngine;

public class AreaMusic : MonoBehaviour {
	[Serializable()]
	private class DeadZone {
		public Transform Transform;
		public float Extent_X;
		public float Extent_Y;
		public float Extent_Z;
	}
	[Serializable()]
	private class FadeZone {
		public enum Axis {
			X, Y, Z
		}
		public Transform Transform;
		public Axis FadeAxis;
		public AnimationCurve FadeCurve;
	}

	public MUSIC Id;

	/// <summary>
	/// Half-sizes of the main box, which is why the gizmo draws them doubled.
	/// </summary>
	public float Extent_X;
	public float Extent_Y;
	public float Extent_Z;

	public AnimationCurve FadeCurve_X;
	public AnimationCurve FadeCurve_Y;
	public AnimationCurve FadeCurve_Z;

	[Space(10)]
	[SerializeField] private Transform _transform;
	[SerializeField] private DeadZone[] _deadZones;
	[SerializeField] private FadeZone[] _fadeZones;

	private Vector3 _position;
	private Vector3 _zonePos;
	private Vector3 _zoneScale;

	private float _volume;

	public void Init(){
	}

	private void OnDrawGizmos(){
		if(AreaManager.Gizmos_IsShowing_AreaMusic){
			Gizmos.color = Color.cyan;
			Gizmos.DrawWireCube(_transform.position, Vector3.right*Extent_X*2f+Vector3.up*Extent_Y*2f+Vector3.forward*Extent_Z*2f);
			if(_deadZones != null){
				Gizmos.color = Color.black;
				for(int i=0; i<_deadZones.Length; i++){
					if(_deadZones[i].Transform == null) continue;
					
					Gizmos.DrawWireCube(_deadZones[i].Transform.position, Vector3.right*_deadZones[i].Extent_X*2f+Vector3.up*_deadZones[i].Extent_Y*2f+Vector3.forward*_deadZones[i].Extent_Z*2f);
				}
			}
			if(_fadeZones != null){
				Gizmos.color = Color.blue;
				for(int i=0; i<_fadeZones.Length; i++){
					if(_fadeZones[i].Transform == null) continue;

					Gizmos.DrawWireCube(_fadeZones[i].Transform.position, _fadeZones[i].Transform.localScale);
				}
			}
		}
	}

	public float CalculateMusicVolume(Vector3 pos){
		_position = _transform.position;
		if(_deadZones != null){
			for(int i=0; i<_deadZones.Length; i++){
				// Unlike the gizmo code, a null Transform here is not skipped and throws.
				_zonePos = _deadZones[i].Transform.position;
				if(pos.x>_zonePos.x-_deadZones[i].Extent_X && pos.x<_zonePos.x+_deadZones[i].Extent_X && 
				pos.y>_zonePos.y-_deadZones[i].Extent_Y && pos.y<_zonePos.y+_deadZones[i].Extent_Y && 
				pos.z>_zonePos.z-_deadZones[i].Extent_Z && pos.z<_zonePos.z+_deadZones[i].Extent_Z){
					return 0f;
				}
			}
		}
		if(_fadeZones != null){
			for(int i=0; i<_fadeZones.Length; i++){
				_zonePos = _fadeZones[i].Transform.position;
				// The local scale is halved to get half-sizes; parent scale and rotation are not
				// taken into account.
				_zoneScale = _fadeZones[i].Transform.localScale;
				_zoneScale.x *= 0.5f;
				_zoneScale.y *= 0.5f;
				_zoneScale.z *= 0.5f;

				if(pos.x>_zonePos.x-_zoneScale.x && pos.x<_zonePos.x+_zoneScale.x && 
				pos.y>_zonePos.y-_zoneScale.y && pos.y<_zonePos.y+_zoneScale.y && 
				pos.z>_zonePos.z-_zoneScale.z && pos.z<_zonePos.z+_zoneScale.z){
					if(_fadeZones[i].FadeAxis == FadeZone.Axis.X){
						// With centre x 10 and scale x 4, the half-size is 2 and the low face is
						// 8; pos.x 11 gives (11-8)/4 = 0.75.
						_volume = _fadeZones[i].FadeCurve.Evaluate((pos.x-(_zonePos.x-_zoneScale.x))/(_zoneScale.x*2f));
						return _volume;
					} else if(_fadeZones[i].FadeAxis == FadeZone.Axis.Y){
						return _fadeZones[i].FadeCurve.Evaluate((pos.y-(_zonePos.y-_zoneScale.y))/(_zoneScale.y*2f));
					} else if(_fadeZones[i].FadeAxis == FadeZone.Axis.Z){
						return _fadeZones[i].FadeCurve.Evaluate((pos.z-(_zonePos.z-_zoneScale.z))/(_zoneScale.z*2f));
					}
				}
			}
		}

		// With Extent_X 5 and a point 2.5 away, flatX is 0.5. Points beyond the extent give values
		// above 1, so the curves decide the result there; a zero extent divides by zero.
		float flatX = Mathf.Abs(pos.x-_position.x)/Extent_X;
		float flatY = Mathf.Abs(pos.y-_position.y)/Extent_Y;
		float flatZ = Mathf.Abs(pos.z-_position.z)/Extent_Z;

		_volume = FadeCurve_X.Evaluate(flatX)*FadeCurve_Y.Evaluate(flatY)*FadeCurve_Z.Evaluate(flatZ);
		return _volume;
	}
}
