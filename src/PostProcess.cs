/*
 * After each render, passes the camera image through one material, in the editor too. At Start it
 * asks the camera for a depth texture for that material to sample.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PostProcess : MonoBehaviour
{
    public Material material;

    private Camera cam;

    #region UnityFunctions

    private void Start()
    {
        cam = GetComponent<Camera>();

        cam.depthTextureMode = DepthTextureMode.Depth;
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, material);
    }

    #endregion
}
