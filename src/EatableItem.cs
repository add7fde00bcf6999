/*
 * Models a food item that is shown through a sequence of eat-state meshes, with only one active at
 * a time, and tints every state mesh with vertex colours sampled from LightingManager. Init builds
 * per-state caches of renderers, mesh instances and colour buffers and subscribes two lighting
 * callbacks, which OnDestroy removes. Both callbacks sample light at the item position only when
 * it counts as moved, then blend the shown colour toward the new one over _lightChangeTime. OnEat
 * advances the visible state and swaps the item id and icon to the leftover ones, while
 * CheckIfEaten and OnHinted read the same state index.
 */
using UnityEngine;

public class EatableItem : InventoryItem
{
    private const int _typeId = 1;

    [SerializeField] private Sprite _icon;
    [SerializeField] private int _leftoverId;
    [SerializeField] private Sprite _leftoverIcon;

    /// <summary>
    /// Init shows state 0, and each OnEat moves forward by one index. Every entry needs a Renderer
    /// and a MeshFilter, because Init reads both without checking.
    /// </summary>
    [SerializeField] private GameObject[] _eatStateObjects;
    /// <summary>
    /// OnHinted indexes this array with the eat-state index, so it needs at least as many entries
    /// as _eatStateObjects.
    /// </summary>
    [SerializeField] private Renderer[] _outlineRenderers;

    protected LightingManager.LightingUpdatedHandler _lightingUpdatedHandler;
    protected LightingManager.LightingAreasUpdatedHandler _lightingAreasUpdatedHandler;

    private Renderer[] _eatStateRenderers;
    private MeshFilter[] _eatStateMeshFilters;
    /// <summary>
    /// Per-state mesh instances whose vertex colours carry the lighting tint.
    /// </summary>
    private Mesh[] _eatStateMeshes;
    /// <summary>
    /// Index of the visible eat state. The final OnEat leaves it at _eatStateObjects.Length, one
    /// past the last index, and OnHinted clamps it back before use.
    /// </summary>
    private int _curEatStateId;

    private Vector3 _lPos;
    private float _lPosF;
    private float _lastLPosF;

    private Vector3 _lastLightingPos;

    /// <summary>
    /// One colour buffer per eat state, sized to that mesh's vertex count. Every entry holds the
    /// same colour because the tint is uniform over the mesh.
    /// </summary>
    private Color[][] _lightColors;

    /// <summary>
    /// Blend progress from _initialLightColor to _nextLightColor. A value of 1 means no blend is
    /// running, and the callbacks use this to return early.
    /// </summary>
    private float _lightT;
    private Color _newLightColor;
    private Color _curLightColor;
    private Color _nextLightColor;
    private Color _initialLightColor;
    private bool _isSamePosition;
    private bool _isSameLightColor;
    private int _lastId;

    protected MaterialPropertyBlock _mainBlock;

    public override void Init()
    {
        // Base Init sets the container parent, area tracking and _isActive before the eat-state
        // setup below.
        base.Init();

        _mainBlock = new MaterialPropertyBlock();

        // Outlines start hidden, and OnHinted later turns on only the one for the current state.
        for (int i = 0; i < _outlineRenderers.Length; i++)
        {
            _outlineRenderers[i].enabled = false;
        }

        // Set product state

        _curEatStateId = 0;

        _eatStateRenderers = new Renderer[_eatStateObjects.Length];

        _eatStateMeshFilters = new MeshFilter[_eatStateObjects.Length];
        _eatStateMeshes = new Mesh[_eatStateObjects.Length];

        _lightColors = new Color[_eatStateObjects.Length][];

        for (int i = 0; i < _eatStateObjects.Length; i++)
        {
            _eatStateRenderers[i] = _eatStateObjects[i].GetComponent<Renderer>();

            _eatStateMeshFilters[i] = _eatStateObjects[i].GetComponent<MeshFilter>();
            // Reading MeshFilter.mesh gives this object its own mesh instance, so later
            // vertex-colour writes do not change the shared mesh asset.
            _eatStateMeshes[i] = _eatStateMeshFilters[i].mesh;

            // Mesh.colors must have one entry per vertex, so the buffer is sized from the shared
            // mesh's vertex count.
            _lightColors[i] = new Color[_eatStateMeshFilters[i].sharedMesh.vertices.Length];

            _eatStateObjects[i].SetActive(false);
        }

        // All states were hidden above, and only state 0 is shown. If _eatStateObjects is empty,
        // this index throws.
        _eatStateObjects[_curEatStateId].SetActive(true);

        // _renderer is the base-class renderer whose layer changes on take, drop and throw, so it
        // must point at the visible state.
        _renderer = _eatStateRenderers[_curEatStateId];

        _lightingUpdatedHandler = OnUpdateLighting;
        _lightingAreasUpdatedHandler = OnUpdateLightingAreas;

        // The delegates are kept in fields so the same instances can be passed to
        // RemoveLightingListener in OnDestroy.
        LightingManager.AddLightingListener(_lightingUpdatedHandler, _lightingAreasUpdatedHandler);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        LightingManager.RemoveLightingListener(_lightingUpdatedHandler, _lightingAreasUpdatedHandler);
    }

    /// <summary>
    /// LightingManager calls this when lighting areas change, and it samples with the second
    /// GetLight argument true. A rigidbody item is always treated as moved and resampled. An item
    /// without one samples once on first activation and afterwards only finishes a running blend.
    /// </summary>
    private void OnUpdateLightingAreas()
    {
        if (_isActive && _gameObject.activeSelf)
        {
            if (_hasRigidbody)
            {
                // No position comparison is made here, so a rigidbody item is resampled on every
                // areas update.
                _isSamePosition = false;

                _lPos = _transform.position;
            }
            else
            {
                // One-time setup for an item without a rigidbody. The sampled colour goes to every
                // state mesh at once with no blend, and _lightT = 1 marks it settled.
                if (!_isLightActivated)
                {
                    _lastLightingPos = _transform.position;

                    _initialLightColor = LightingManager.GetLight(_lastLightingPos, true);

                    _curLightColor = _initialLightColor;
                    _nextLightColor = _curLightColor;

                    for (int i = 0; i < _eatStateRenderers.Length; i++)
                    {
                        for (int j = 0; j < _lightColors[i].Length; j++)
                        {
                            _lightColors[i][j] = _curLightColor;
                        }

                        _eatStateMeshes[i].colors = _lightColors[i];
                        _eatStateMeshFilters[i].mesh = _eatStateMeshes[i];
                    }

                    _lightT = 1f;
                    _isLightActivated = true;
                }

                // Items without a rigidbody never resample after this first activation.
                _isSamePosition = true;
            }

            if (!_isSamePosition)
            {
                _isSameLightColor = false;

                _newLightColor = LightingManager.GetLight(_lPos, true);

                _lastLightingPos = _lPos;

                // Color
                _lPosF = _nextLightColor.r;
                _lastLPosF = _newLightColor.r;

                // The new sample is compared with the blend target one channel at a time (r, then
                // g, then b), and alpha is not compared. An equal colour with no blend running
                // returns. An equal colour mid-blend sets _isSameLightColor, so the running blend
                // continues instead of restarting.
                if (_lPosF == _lastLPosF)
                {
                    _lPosF = _nextLightColor.g;
                    _lastLPosF = _newLightColor.g;

                    if (_lPosF == _lastLPosF)
                    {
                        _lPosF = _nextLightColor.b;
                        _lastLPosF = _newLightColor.b;

                        if (_lPosF == _lastLPosF)
                        {
                            if (_lightT == 1f)
                            {
                                return;
                            }

                            _isSameLightColor = true;
                        }
                    }
                }

                // A different colour restarts the blend from the colour shown now, so a change
                // during a blend continues smoothly from the current tint.
                if (!_isSameLightColor)
                {
                    _nextLightColor = _newLightColor;
                    _initialLightColor = _curLightColor;
                    _lightT = 0f;
                }
            }

            if (_lightT < 1f)
            {
                // With _lightChangeTime 0.2 and deltaTime 0.02, each call adds 0.1, so a blend
                // takes ten callbacks. The clamp keeps Lerp from overshooting the target.
                _lightT += Time.deltaTime / _lightChangeTime;
                if (_lightT >= 1f)
                {
                    _lightT = 1f;
                }

                _curLightColor = Color.Lerp(_initialLightColor, _nextLightColor, _lightT);

                // Every state mesh is tinted, not only the visible one, so a state revealed later
                // by OnEat already has the current colour.
                for (int i = 0; i < _eatStateRenderers.Length; i++)
                {
                    for (int j = 0; j < _lightColors[i].Length; j++)
                    {
                        _lightColors[i][j] = _curLightColor;
                    }

                    _eatStateMeshes[i].colors = _lightColors[i];
                    _eatStateMeshFilters[i].mesh = _eatStateMeshes[i];
                }
            }
        }
    }

    /// <summary>
    /// LightingManager calls this on a regular lighting update, and it samples with the second
    /// GetLight argument false. A rigidbody item resamples only when its position differs from the
    /// last sampled one in x, y or z. An unchanged position with no blend running returns at once.
    /// </summary>
    private void OnUpdateLighting()
    {
        if (_isActive && _gameObject.activeSelf)
        {
            if (_hasRigidbody)
            {
                _isSamePosition = false;

                _lPos = _transform.position;

                // Vector3
                _lPosF = _lPos.x;
                _lastLPosF = _lastLightingPos.x;

                if (_lPosF == _lastLPosF)
                {
                    _lPosF = _lPos.y;
                    _lastLPosF = _lastLightingPos.y;

                    if (_lPosF == _lastLPosF)
                    {
                        _lPosF = _lPos.z;
                        _lastLPosF = _lastLightingPos.z;

                        if (_lPosF == _lastLPosF)
                        {
                            if (_lightT == 1f)
                            {
                                return;
                            }

                            // The position is unchanged but a blend is still running, so sampling
                            // is skipped and only the blend advances.
                            _isSamePosition = true;
                        }
                    }
                }
            }
            else
            {
                // Same one-time setup as in OnUpdateLightingAreas, but the colour is sampled with
                // the second GetLight argument false.
                if (!_isLightActivated)
                {
                    _lastLightingPos = _transform.position;

                    _initialLightColor = LightingManager.GetLight(_lastLightingPos, false);

                    _curLightColor = _initialLightColor;
                    _nextLightColor = _curLightColor;

                    for (int i = 0; i < _eatStateRenderers.Length; i++)
                    {
                        for (int j = 0; j < _lightColors[i].Length; j++)
                        {
                            _lightColors[i][j] = _curLightColor;
                        }

                        _eatStateMeshes[i].colors = _lightColors[i];
                        _eatStateMeshFilters[i].mesh = _eatStateMeshes[i];
                    }

                    _lightT = 1f;
                    _isLightActivated = true;
                }

                _isSamePosition = true;
            }

            if (!_isSamePosition)
            {
                _isSameLightColor = false;

                _newLightColor = LightingManager.GetLight(_lPos, false);

                _lastLightingPos = _lPos;

                // Color
                _lPosF = _nextLightColor.r;
                _lastLPosF = _newLightColor.r;

                if (_lPosF == _lastLPosF)
                {
                    _lPosF = _nextLightColor.g;
                    _lastLPosF = _newLightColor.g;

                    if (_lPosF == _lastLPosF)
                    {
                        _lPosF = _nextLightColor.b;
                        _lastLPosF = _newLightColor.b;

                        if (_lPosF == _lastLPosF)
                        {
                            if (_lightT == 1f)
                            {
                                return;
                            }

                            _isSameLightColor = true;
                        }
                    }
                }

                if (!_isSameLightColor)
                {
                    _nextLightColor = _newLightColor;
                    _initialLightColor = _curLightColor;
                    _lightT = 0f;
                }
            }

            if (_lightT < 1f)
            {
                _lightT += Time.deltaTime / _lightChangeTime;
                if (_lightT >= 1f)
                {
                    _lightT = 1f;
                }

                _curLightColor = Color.Lerp(_initialLightColor, _nextLightColor, _lightT);

                for (int i = 0; i < _eatStateRenderers.Length; i++)
                {
                    for (int j = 0; j < _lightColors[i].Length; j++)
                    {
                        _lightColors[i][j] = _curLightColor;
                    }

                    _eatStateMeshes[i].colors = _lightColors[i];
                    _eatStateMeshFilters[i].mesh = _eatStateMeshes[i];
                }
            }
        }
    }

    /// <summary>
    /// The base method moves only the root object and _renderer to the held layer. Every eat-state
    /// object is moved too, so hidden states are also on the held layer when OnEat shows them.
    /// </summary>
    protected override void OnTakeItem(Transform joint)
    {
        base.OnTakeItem(joint);

        for (int i = 0; i < _eatStateObjects.Length; i++)
        {
            _eatStateObjects[i].layer = InventoryManager.HeldMask;
        }
    }

    public override Sprite GetSprite()
    {
        return _icon;
    }

    public override void OnHinted(bool state)
    {
        // After the final OnEat, _curEatStateId is one past the end, so it is clamped to the last
        // state before indexing the outline array.
        int curEatStateId = _curEatStateId;
        if (curEatStateId >= _eatStateObjects.Length)
        {
            curEatStateId = _eatStateObjects.Length - 1;
        }

        // All outlines are reset first. _mainBlock is refilled from each renderer, so that
        // renderer's other block values are written back unchanged.
        for (int i = 0; i < _outlineRenderers.Length; i++)
        {
            _outlineRenderers[i].enabled = false;
            _outlineRenderers[i].GetPropertyBlock(_mainBlock);
            _mainBlock.SetFloat(_highlightSwitchName, 0f);
            _outlineRenderers[i].SetPropertyBlock(_mainBlock);
        }

        _outlineRenderers[curEatStateId].enabled = state;
        _outlineRenderers[curEatStateId].GetPropertyBlock(_mainBlock);
        _mainBlock.SetFloat(_highlightSwitchName, state ? 1f : 0f);
        _outlineRenderers[curEatStateId].SetPropertyBlock(_mainBlock);
    }

    /// <summary>
    /// Returns true once the last state is shown or passed. With three states this is true at index
    /// 2 and at 3.
    /// </summary>
    public bool CheckIfEaten()
    {
        return _curEatStateId >= _eatStateObjects.Length - 1;
    }

    /// <summary>
    /// Each call swaps Id and icon to the leftover values and reports the old and new id to
    /// InventoryManager. After the first call, both ids passed are _leftoverId. The state index
    /// then moves forward by one.
    /// </summary>
    public void OnEat()
    {
        _lastId = Id;
        Id = _leftoverId;
        _icon = _leftoverIcon;

        InventoryManager.instance.UpdateItem(_lastId, _leftoverId);

        _curEatStateId++;
        if (_curEatStateId < _eatStateObjects.Length)
        {
            _renderer = _eatStateRenderers[_curEatStateId];

            for (int i = 0; i < _eatStateObjects.Length; i++)
            {
                _eatStateObjects[i].SetActive(false);
            }

            _eatStateObjects[_curEatStateId].SetActive(true);
        }
        else
        {
            // Past the last state, the index stays at Length, the last state object remains
            // visible and _renderer is unchanged.
            _curEatStateId = _eatStateObjects.Length;
        }
    }

    public override void OnThrow(Vector3 force)
    {
        base.OnThrow(force);

        // Returns every eat-state object to the default layer, mirroring OnTakeItem.
        for (int i = 0; i < _eatStateObjects.Length; i++)
        {
            _eatStateObjects[i].layer = InventoryManager.DefMask;
        }
    }
}
