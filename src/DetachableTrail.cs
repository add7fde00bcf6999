/*
 * Hides the trail renderer at Awake and turns it back on at Start with its points cleared.
 * OnDetach unparents the trail so it stays in the world, then removes this component.
 */
using UnityEngine;

public class DetachableTrail : MonoBehaviour
{
    #region Variables

    [SerializeField] private Transform _trail;

    private TrailRenderer _renderer;

    #endregion

    #region UnityFunctions

    private void Awake()
    {
        _renderer = _trail.GetComponent<TrailRenderer>();
        _renderer.enabled = false;
    }

    private void Start()
    {
        _renderer.enabled = true;
        _renderer.Clear();
    }

    #endregion

    #region PublicFunctions

    public void OnDetach()
    {
        _trail.parent = null;
        _trail = null;

        _renderer = null;
        Destroy(this);
    }

    #endregion
}
