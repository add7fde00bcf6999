/*
 * Creates a small ring of Particles objects for each configured effect type ahead of time and
 * replays them in rotation instead of creating effects on demand. Init must run first: it sets the
 * static instance and builds the pools under this object's transform. Each Play call sets up the
 * next slot of its type, starts it, advances the slot counter and returns the slot index.
 * StopParticles takes that index to halt the slot and reparent it back to the manager.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleManager : MonoBehaviour
{
    [System.Serializable]
    public class ParticlePrefab
    {
        public ParticleType Type;
        public GameObject Prefab;
    }


    public enum ParticleType
    {
        WATER,
        SNOW,
        CAT_HEARTS,
        VEND_ELECTRICITY,
        VEND_SMOKE,
        DIALOG_HEARTS,
        MUNCH,
        SLEEP,
        PINECONE,
        FOOTPRINT_SNOW,
        DIALOG_ATTENTION,
        ATTENTION,
        DIALOG_QUESTION,
        DIALOG_IRRITATED,
        DIALOG_UPSET,
        DIALOG_NERVOUS,
        DIALOG_COOL,
        DIALOG_GLEE,
        SNOWFACE,
        CAT_IRRITATED,
    }


    /// <summary>
    /// Pool size per effect type; a fourth play of the same type reuses and restarts the first
    /// slot.
    /// </summary>
    private const int _particleCount = 3;


    public static ParticleManager instance;

    [SerializeField]
    private ParticlePrefab[] _particlePrefabs;

    [SerializeField, Space(10)]
    private Sprite[] _counterSprites;

    private Dictionary<int, Particles[]> _particles;
    /// <summary>
    /// For each type, the index of the slot the next Play call will use, always in
    /// 0.._particleCount-1.
    /// </summary>
    private Dictionary<int, int> _curParticleIds;

    private Transform _transform;

    


    private Transform _counterT;

    private Color _mColor;


    public Sprite[] CounterSprites { get { return _counterSprites; } }


    public void Init()
    {
        instance = this;
        _transform = transform;

        LoadParticles();
    }

    private void LoadParticles()
    {
        _particles = new Dictionary<int, Particles[]>();
        _curParticleIds = new Dictionary<int, int>();

        GameObject go;

        for (int i = 0; i < _particlePrefabs.Length; i++)
        {
            // Listing the same Type twice in _particlePrefabs makes Dictionary.Add throw. A type
            // with no entry has no pool, and Play calls for it throw KeyNotFoundException.
            _particles.Add((int)_particlePrefabs[i].Type, new Particles[_particleCount]);

            for (int j = 0; j < _particles[(int)_particlePrefabs[i].Type].Length; j++)
            {
                // Each prefab must carry a Particles component, which is initialised right after
                // instantiation.
                go = Instantiate(_particlePrefabs[i].Prefab, _transform);
                _particles[(int)_particlePrefabs[i].Type][j] = go.GetComponent<Particles>();
                _particles[(int)_particlePrefabs[i].Type][j].Init();
            }

            _curParticleIds.Add((int)_particlePrefabs[i].Type, 0);
        }
    }

    public int PlayParticles(ParticleType type, Vector3 pos, Vector3 forward, Transform parent = null, float[] multiplyColor = null)
    {
        if (parent == null) _particles[(int)type][_curParticleIds[(int)type]].SetParent(_transform);
        else _particles[(int)type][_curParticleIds[(int)type]].SetParent(parent);

        // When given, multiplyColor is read as RGBA and needs at least four elements; null gives
        // white.
        if (multiplyColor == null) _mColor = Color.white;
        else _mColor = new Color(multiplyColor[0], multiplyColor[1], multiplyColor[2], multiplyColor[3]);
        _particles[(int)type][_curParticleIds[(int)type]].SetColor(_mColor);

        _particles[(int)type][_curParticleIds[(int)type]].SetPosition(pos);
        _particles[(int)type][_curParticleIds[(int)type]].SetForward(forward);
        _particles[(int)type][_curParticleIds[(int)type]].Play();

        var id = _curParticleIds[(int)type];
        // Round-robin advance: with three slots the returned ids run 0, 1, 2, 0. A returned id
        // therefore refers to this effect only until three more plays of the same type.
        _curParticleIds[(int)type] = (_curParticleIds[(int)type] + 1) % _particleCount;

        return id;
    }

    public int PlayParticles_Up(ParticleType type, Vector3 pos, Vector3 up, float[] multiplyColor = null)
    {
        // Unlike the other overloads, this one does not set a parent, so the slot keeps whichever
        // parent it had last.
        if (multiplyColor == null) _mColor = Color.white;
        else _mColor = new Color(multiplyColor[0], multiplyColor[1], multiplyColor[2], multiplyColor[3]);
        _particles[(int)type][_curParticleIds[(int)type]].SetColor(_mColor);

        _particles[(int)type][_curParticleIds[(int)type]].SetPosition(pos);
        _particles[(int)type][_curParticleIds[(int)type]].SetUp(up);
        _particles[(int)type][_curParticleIds[(int)type]].Play();

        var id = _curParticleIds[(int)type];
        _curParticleIds[(int)type] = (_curParticleIds[(int)type] + 1) % _particleCount;

        return id;
    }

    public int PlayParticles(ParticleType type, Vector3 pos, Vector3 forward, float radius, float[] multiplyColor = null)
    {
        if (multiplyColor == null) _mColor = Color.white;
        else _mColor = new Color(multiplyColor[0], multiplyColor[1], multiplyColor[2], multiplyColor[3]);
        _particles[(int)type][_curParticleIds[(int)type]].SetColor(_mColor);

        _particles[(int)type][_curParticleIds[(int)type]].SetPosition(pos);
        _particles[(int)type][_curParticleIds[(int)type]].SetForward(forward);
        _particles[(int)type][_curParticleIds[(int)type]].SetRadius(radius);
        _particles[(int)type][_curParticleIds[(int)type]].Play();

        var id = _curParticleIds[(int)type];
        _curParticleIds[(int)type] = (_curParticleIds[(int)type] + 1) % _particleCount;

        return id;
    }

    public void StopParticles(ParticleType type, int id)
    {
        // Returns quietly before Init has built the pools, or when the pooled object has been
        // destroyed.
        if (_particles == null || _particles[(int)type][id] == null) return;

        _particles[(int)type][id].Stop();
        // Reparenting to the manager detaches the slot from any object PlayParticles attached it
        // to.
        _particles[(int)type][id].SetParent(_transform);
    }
}
