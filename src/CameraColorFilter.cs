/*
 * Post-processes the camera's image by blitting it through one material each frame, after Start
 * disables the component when image effects or the material's shader are unsupported.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class CameraColorFilter : MonoBehaviour
{
	#region Variables
	[SerializeField]
	private Material	_material = default(Material);
	#endregion

	#region Methods
	#region unity handlers
	void Start () {
		if(!SystemInfo.supportsImageEffects
		|| null == _material
		|| null == _material.shader
		|| !_material.shader.isSupported) {
			enabled = false;
			return;
		}
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination) {
		Graphics.Blit(source, destination, _material);
	}
	#endregion
	#endregion
}
