/*
 * Sets up a price tag under a joint. Init stores the product id, snaps the tag onto its parent,
 * and hides it when no material is given. It allows hinting and use only for ids of zero or more.
 * OnHinted toggles the outline renderer.
 */
using UnityEngine;

public class PriceTag : UsableObject
{
    [SerializeField] private Renderer _renderer;
    private int _productId;

    public int ProductId { get { return _productId; } }

    public void Init(int id, Material mat)
    {
        base.Init();

        _productId = id;
        _transform = transform;
        _transform.localPosition = Vector3.zero;
        _transform.localRotation = Quaternion.identity;

        if (mat == null)
            _renderer.enabled = false;
        else
        {
            _renderer.sharedMaterial = mat;
            _renderer.enabled = true;
        }

        // A negative id blocks both hinting and use.
        if (_productId < 0)
        {
            _isHintBlocked = true;
            _isUseBlocked = true;
        }
        else
        {
            _isHintBlocked = false;
            _isUseBlocked = false;
        }

        _outline_Renderer.enabled = false;
    }

    public override void OnHinted(bool state)
    {
        if (_outline_Renderer == null)
            return;

        _outline_Renderer.enabled = state;
    }
}
