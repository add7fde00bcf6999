/*
 * Moves the rigidbody's center of mass 0.13 units below its origin.
 */
using UnityEngine;

public class Ball : InventoryItem_Mesh
{
    private const float _massCenterY = -0.13f;
    
    public override void Init()
    {
        base.Init();

        _rigidbody.centerOfMass = Vector3.up * _massCenterY;
    }
}
