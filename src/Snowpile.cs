/*
 * Plays a snow step sound and a snow particle effect at the player's mouth whenever a collider
 * enters or leaves this trigger.
 */
using UnityEngine;


public class Snowpile : MonoBehaviour
{
    private Transform _transform;
    private SphereCollider _collider;

    private Vector3 _pos;
    private Vector3 _pos_t;
    private Vector3 _dir_t;

    private Transform _mouth_T;


    void Awake()
    {
        _transform = transform;
        _collider = GetComponent<SphereCollider>();
        _pos = _transform.position;
    }


    void OnTriggerEnter(Collider col)
    {
        AudioManager.instance.PlaySFX(SFX.STEP_SNOW_2, UnityEngine.Random.Range(0.75f, 1.25f), 0f);
        // The collider must carry a Player component. Its mouth transform supplies the effect's
        // position and direction and is also passed to the particle call.
        _mouth_T = col.GetComponent<Player>().MouthT;
        ParticleManager.instance.PlayParticles(ParticleManager.ParticleType.SNOWFACE, _mouth_T.position, _mouth_T.forward, _mouth_T, null);
    }

    void OnTriggerExit(Collider col)
    {
        AudioManager.instance.PlaySFX(SFX.STEP_SNOW_2, UnityEngine.Random.Range(0.75f, 1.25f), 0f);
        _mouth_T = col.GetComponent<Player>().MouthT;
        ParticleManager.instance.PlayParticles(ParticleManager.ParticleType.SNOWFACE, _mouth_T.position, _mouth_T.forward, _mouth_T, null);
    }
}
