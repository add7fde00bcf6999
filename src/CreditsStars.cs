/*
 * Spins its transform around the local forward axis at _rotateSpeed degrees per second, both in
 * play mode and in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CreditsStars : MonoBehaviour
{
    #region Variables

    [SerializeField] private float _rotateSpeed;

    private Transform _transform;

    #endregion

    #region UnityFunctions

    private void Start()
    {
        _transform = transform;
    }

    private void Update()
    {
        OnRotate();
    }

    #endregion

    #region PrivateFunctions

    private void OnRotate()
    {
        _transform.localRotation *= Quaternion.Euler(_rotateSpeed * Time.deltaTime * Vector3.forward);
    }

    #endregion
}
