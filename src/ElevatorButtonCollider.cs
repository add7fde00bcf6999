/*
 * Forwards any hit it receives to the callback given in Init, and lets its owner switch the whole
 * game object on or off; Init must run before either.
 */
using System;
using UnityEngine;

public class ElevatorButtonCollider : MonoBehaviour, IHittable
{
    private GameObject _go;

    private Action<Rigidbody> _hit_Callback;


    public void Init(Action<Rigidbody> onHit)
    {
        _go = gameObject;
        _hit_Callback = onHit;
    }

    public void SetActive(bool state)
    {
        _go.SetActive(state);
    }

    public void OnHit(Rigidbody rbody, Vector3 velocity, Vector3 contactPoint, Vector3 contactNormal)
    {
        OnHit(rbody);
    }

    public void OnHit(Rigidbody rbody)
    {
        _hit_Callback(rbody);
    }
}
