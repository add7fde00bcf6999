/*
 * Tints a mesh-based inventory item by writing one light color into every vertex color, driven by
 * two LightingManager handlers registered in Init and removed in OnDestroy. Items with a rigidbody
 * take fresh light samples, while items without one sample only while _isLightActivated is still
 * false. When a sample differs in red, green or blue from the current target, a fade restarts from
 * the color shown now and advances by frame time on each later call. Hinting toggles a highlight
 * shader value through a property block.
 */
using UnityEngine;

public class InventoryItem_Mesh : InventoryItem {
	[Header("InventoryItem_Mesh")]
	[SerializeField]
	protected MeshFilter _meshFilter;

	[SerializeField]
	protected Sprite _icon;

	protected LightingManager.LightingUpdatedHandler _lightingUpdatedHandler;
	protected LightingManager.LightingAreasUpdatedHandler _lightingAreasUpdatedHandler;

	protected MaterialPropertyBlock _mainBlock;
	protected Mesh _mesh;
	protected Vector3 _lPos;
    protected float _lPosF;
    protected float _lastLPosF;
    protected Vector3 _lastLightingPos;
	/// <summary>
	/// One entry per vertex of the shared mesh, all set to the same color before being written to
	/// _mesh.colors.
	/// </summary>
	protected Color[] _lightColors;

    /// <summary>
    /// Fade progress from 0 to 1; exactly 1 means no fade is running, which the early returns test
    /// for.
    /// </summary>
    private float _lightT;
	private Color _newLightColor;
    private Color _curLightColor;
    private Color _nextLightColor;
	private Color _initialLightColor;
    private bool _isSamePosition;
    private bool _isSameLightColor;

	/// <summary>
	/// Unregisters both lighting handlers and destroys the mesh instance taken in Init, which this
	/// item owns.
	/// </summary>
	protected override void OnDestroy() {
		base.OnDestroy();
		LightingManager.RemoveLightingListener(_lightingUpdatedHandler, _lightingAreasUpdatedHandler);
		if (_mesh != null) {
			Destroy(_mesh);
		}
	}

	public override void Init() {
		base.Init();
		_mainBlock = new MaterialPropertyBlock();
		// Reading MeshFilter.mesh gives this object its own mesh instance, so writing vertex
		// colors leaves other users of the asset untouched.
		_mesh = _meshFilter.mesh;
		_lightColors = new Color[_meshFilter.sharedMesh.vertices.Length];
		_lightingUpdatedHandler = new LightingManager.LightingUpdatedHandler(OnUpdateLighting);
		_lightingAreasUpdatedHandler = new LightingManager.LightingAreasUpdatedHandler(OnUpdateLightingAreas);
		LightingManager.AddLightingListener(_lightingUpdatedHandler, _lightingAreasUpdatedHandler);
	}

	/// <summary>
	/// Areas handler: rigidbody items resample on every call regardless of position, and samples
	/// use GetLight with true.
	/// </summary>
	protected virtual void OnUpdateLightingAreas() {
		if (_isActive) {
			if (_hasRigidbody) {
				_isSamePosition = false;
				_lPos = _transform.position;
			} else {
                // The first call for a static item snaps straight to the sampled color with no
                // fade; once _isLightActivated is set, later calls in either handler skip this
                // block.
                if (!_isLightActivated) {
                    _lastLightingPos = _transform.position;
                    _initialLightColor = LightingManager.GetLight(_lastLightingPos, true);
                    _curLightColor = _initialLightColor;
                    _nextLightColor = _curLightColor;
                    for (int i = 0; i < _lightColors.Length; i++) {
                        _lightColors[i] = _curLightColor;
                    }
					_mesh.colors = _lightColors;
					_meshFilter.mesh = _mesh;
					_lightT = 1f;
					_isLightActivated = true;
                }
				_isSamePosition = true;
			}

			// Compares the new sample with the fade target channel by channel, with exact equality
			// and ignoring alpha. An unchanged target with a finished fade returns at once; an
			// unchanged target mid-fade keeps fading.
			if (!_isSamePosition) {
				_isSameLightColor = false;
				_newLightColor = LightingManager.GetLight(_lPos, true);
				_lastLightingPos = _lPos;
				_lPosF = _nextLightColor.r;
                _lastLPosF = _newLightColor.r;
                if (_lPosF == _lastLPosF) {
                    _lPosF = _nextLightColor.g;
                    _lastLPosF = _newLightColor.g;
                    if (_lPosF == _lastLPosF) {
                        _lPosF = _nextLightColor.b;
						_lastLPosF = _newLightColor.b;
                        if (_lPosF == _lastLPosF) {
                            if (_lightT == 1f) {
                                return;
                            }
                            _isSameLightColor = true;
                        }
                    }
                }

                if (!_isSameLightColor) {
					_nextLightColor = _newLightColor;
                    // The fade restarts from the color shown now, so a change arriving mid-fade
                    // continues smoothly instead of jumping.
                    _initialLightColor = _curLightColor;
                    _lightT = 0f;
                }
			}

			// With _lightChangeTime 0.5 and deltaTime 0.02, each call adds 0.04, so a fade
			// finishes after 25 calls; the clamp stops any overshoot past 1.
			if (_lightT < 1f) {
				_lightT += Time.deltaTime / _lightChangeTime;
                if (_lightT >= 1f) {
                    _lightT = 1f;
                }
                _curLightColor = Color.Lerp(_initialLightColor, _nextLightColor, _lightT);
                for (int i = 0; i < _lightColors.Length; i++) {
                    _lightColors[i] = _curLightColor;
                }
				_mesh.colors = _lightColors;
				_meshFilter.mesh = _mesh;
			}
		}
	}

	/// <summary>
	/// Per-update handler: a rigidbody item resamples only when its position differs from
	/// _lastLightingPos on some axis, using GetLight with false; otherwise it mirrors the areas
	/// handler.
	/// </summary>
	protected virtual void OnUpdateLighting() {
		if (_isActive) {
			if (_hasRigidbody) {
				_isSamePosition = false;
				_lPos = _transform.position;
				_lPosF = _lPos.x;
				_lastLPosF = _lastLightingPos.x;
				if (_lPosF == _lastLPosF) {
					_lPosF = _lPos.y;
					_lastLPosF = _lastLightingPos.y;
					if (_lPosF == _lastLPosF) {
						_lPosF = _lPos.z;
						_lastLPosF = _lastLightingPos.z;
						// Same position with no fade running means nothing can change, so the call
						// returns; mid-fade it skips resampling but keeps fading.
						if (_lPosF == _lastLPosF) {
							if (_lightT == 1f) {
                                return;
							}
							_isSamePosition = true;
						}
					}
				}
			} else {
                if (!_isLightActivated) {
                    _lastLightingPos = _transform.position;
                    _initialLightColor = LightingManager.GetLight(_lastLightingPos, false);
                    _curLightColor = _initialLightColor;
                    _nextLightColor = _curLightColor;
                    for (int i = 0; i < _lightColors.Length; i++) {
                        _lightColors[i] = _curLightColor;
                    }
					_mesh.colors = _lightColors;
					_meshFilter.mesh = _mesh;
					_lightT = 1f;
					_isLightActivated = true;
                }
				_isSamePosition = true;
			}

			if (!_isSamePosition) {
				_isSameLightColor = false;
				_newLightColor = LightingManager.GetLight(_lPos, false);
				_lastLightingPos = _lPos;
				_lPosF = _nextLightColor.r;
                _lastLPosF = _newLightColor.r;
                if (_lPosF == _lastLPosF) {
                    _lPosF = _nextLightColor.g;
                    _lastLPosF = _newLightColor.g;
                    if (_lPosF == _lastLPosF) {
                        _lPosF = _nextLightColor.b;
						_lastLPosF = _newLightColor.b;
                        if (_lPosF == _lastLPosF) {
                            if (_lightT == 1f) {
                                return;
                            }
                            _isSameLightColor = true;
                        }
                    }
                }

                if (!_isSameLightColor) {
					_nextLightColor = _newLightColor;
                    _initialLightColor = _curLightColor;
                    _lightT = 0f;
                }
			}

			if (_lightT < 1f) {
				_lightT += Time.deltaTime / _lightChangeTime;
                if (_lightT >= 1f) {
                    _lightT = 1f;
                }
                _curLightColor = Color.Lerp(_initialLightColor, _nextLightColor, _lightT);
                for (int i = 0; i < _lightColors.Length; i++) {
                    _lightColors[i] = _curLightColor;
                }
				_mesh.colors = _lightColors;
				_meshFilter.mesh = _mesh;
			}
		}
	}

	/// <summary>
	/// Reads the renderer's current property block first so its other values survive, then sets the
	/// highlight switch to 1 or 0.
	/// </summary>
	public override void OnHinted(bool state) {
		base.OnHinted(state);

		if (_renderer == null)
			return;
		_renderer.GetPropertyBlock(_mainBlock);
		_mainBlock.SetFloat(_highlightSwitchName, state ? 1f : 0f);
		_renderer.SetPropertyBlock(_mainBlock);
	}

	public override Sprite GetSprite() {
		return _icon;
	}
}
