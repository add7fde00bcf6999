/*
 * Spins the star box each frame by _starbox_Speed degrees per second on each axis.
 */
using UnityEngine;

public class RoofSkybox : MonoBehaviour {
	[SerializeField] private Transform _starbox_T;
	[SerializeField] private Vector3 _starbox_Speed;

	private void Update(){
		RotateSkybox();
	}
	private void RotateSkybox(){
		_starbox_T.Rotate(_starbox_Speed*Time.deltaTime);
	}
}
