/*
 * Sprite-based inventory product that tints its SpriteRenderer with sampled light and shows one
 * shared outline highlight when hinted. Init caches the sprite's center and a copy of its outline
 * points, mirrored in x when the sprite is flipped, and registers two LightingManager handlers
 * that OnDestroy removes. Lighting follows the same flow as the mesh item: rigidbody items
 * resample, static items take one sample, and a differing sample restarts a fade from the
 * renderer's present color. InitStatic must set the shared highlight before any OnHinted call.
 */
using UnityEngine;

public class ProductItem : InventoryItem {
	private const int _typeId = 2;
	private const float _massCenterY = 0.01f;

	/// <summary>
	/// One highlight serves every product, so hinting a product reparents it away from whichever
	/// product held it before.
	/// </summary>
	private static ProductHighlight _highlight;

    protected LightingManager.LightingUpdatedHandler _lightingUpdatedHandler;
    protected LightingManager.LightingAreasUpdatedHandler _lightingAreasUpdatedHandler;

    private SpriteRenderer _spriteRenderer;
	private Transform _rendererT;
    private Mesh _mesh;
    private Vector3 _lPos;
	private Vector3 _lastLightingPos;
    private float _lPosF;
    private float _lastLPosF;
    private float _lightT;
    private Color _newLightColor;
    private Color _curLightColor;
    /// <summary>
    /// Here _curLightColor holds the fade target and _initialLightColor the fade start; the color
    /// actually shown lives on the sprite renderer.
    /// </summary>
    private Color _initialLightColor;
    private bool _isSamePosition;
    private bool _isSameLightColor;
	private Vector2 _meshCenter;
	private Vector2[] _meshVerts;

	public static void InitStatic(ProductHighlight highlight) {
		_highlight = highlight;
	}

	public override void Init() {
		base.Init();
		_spriteRenderer = (SpriteRenderer)_renderer;
		_rendererT = _renderer.transform;
		_meshCenter = _spriteRenderer.sprite.bounds.center;
		// This copy is what the flip below and ProductHighlight's in-place sort later modify.
		_meshVerts = (Vector2[])_spriteRenderer.sprite.vertices.Clone();
		if (_spriteRenderer.flipX) {
			// Mirrors the outline about the sprite's local y axis; for example, a center at x 0.2
			// becomes -0.2.
			_meshCenter.x = -_meshCenter.x;
			for(int i = 0; i < _meshVerts.Length; i++) {
				_meshVerts[i].x = -_meshVerts[i].x;
			}
		}
		_lightingUpdatedHandler = new LightingManager.LightingUpdatedHandler(OnUpdateLighting);
		_lightingAreasUpdatedHandler = new LightingManager.LightingAreasUpdatedHandler(OnUpdateLightingAreas);
		LightingManager.AddLightingListener(_lightingUpdatedHandler, _lightingAreasUpdatedHandler);
	}

    protected override void OnActivate(int areaId) {
        base.OnActivate(areaId);
    }

    protected override void OnDeactivate(int areaId) {
        base.OnDeactivate(areaId);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        LightingManager.RemoveLightingListener(_lightingUpdatedHandler, _lightingAreasUpdatedHandler);
    }

    /// <summary>
    /// Rigidbody items resample on every areas update using GetLight with true; static items set
    /// the color directly on the first call and are skipped after that.
    /// </summary>
    private void OnUpdateLightingAreas() {
        if (_isActive) {
            if (_hasRigidbody) {
                _isSamePosition = false;
            } else {
                if (!_isLightActivated) {
					_lastLightingPos = _transform.position;
					_spriteRenderer.color = LightingManager.GetLight(_lastLightingPos, true);
					_initialLightColor = _spriteRenderer.color;
                    _lightT = 1f;
					_isLightActivated = true;
                }
                _isSamePosition = true;
            }


            if (!_isSamePosition) {
                _isSameLightColor = false;
				_lPos = _transform.position;
                _newLightColor = LightingManager.GetLight(_lPos, true);
				_lastLightingPos = _lPos;
                // Exact comparison per channel, ignoring alpha: an unchanged target with a
                // finished fade returns, and an unchanged target mid-fade keeps fading.
                _lPosF = _curLightColor.r;
                _lastLPosF = _newLightColor.r;
                if (_lPosF == _lastLPosF) {
                    _lPosF = _curLightColor.g;
                    _lastLPosF = _newLightColor.g;
                    if (_lPosF == _lastLPosF) {
                        _lPosF = _curLightColor.b;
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
                    _curLightColor = _newLightColor;
                    // Starting from the renderer's current color keeps an interrupted fade from
                    // jumping.
                    _initialLightColor = _spriteRenderer.color;
                    _lightT = 0f;
                }
            }

            // Progress grows by deltaTime / _lightChangeTime per call: 0.02 / 0.25 adds 0.08,
            // finishing after 13 calls, with the clamp catching the overshoot.
            if (_lightT < 1f) {
				_lightT += Time.deltaTime / _lightChangeTime;
                if (_lightT >= 1f) {
                    _lightT = 1f;
                }

				_spriteRenderer.color = Color.Lerp(_initialLightColor, _curLightColor, _lightT);
            }
        }
    }

    /// <summary>
    /// Rigidbody items skip resampling while their position exactly matches _lastLightingPos, and
    /// return outright once no fade is running.
    /// </summary>
    private void OnUpdateLighting() {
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
					_spriteRenderer.color = LightingManager.GetLight(_lastLightingPos, false);
					_initialLightColor = _spriteRenderer.color;
					_lightT = 1f;
					_isLightActivated = true;
                }
				_isSamePosition = true;
            }


            if (!_isSamePosition) {
                _isSameLightColor = false;
                _newLightColor = LightingManager.GetLight(_lPos, false);
				_lastLightingPos = _lPos;
                _lPosF = _curLightColor.r;
                _lastLPosF = _newLightColor.r;
                if (_lPosF == _lastLPosF) {
                    _lPosF = _curLightColor.g;
                    _lastLPosF = _newLightColor.g;
                    if (_lPosF == _lastLPosF) {
                        _lPosF = _curLightColor.b;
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
                    _curLightColor = _newLightColor;
                    _initialLightColor = _spriteRenderer.color;
                    _lightT = 0f;
                }
            }

            if (_lightT < 1f) {
				_lightT += Time.deltaTime / _lightChangeTime;
                if (_lightT >= 1f) {
                    _lightT = 1f;
                }

				_spriteRenderer.color = Color.Lerp(_initialLightColor, _curLightColor, _lightT);
            }
        }
    }

    protected override void OnTakeItem(Transform joint) {
		base.OnTakeItem(joint);
	}

	/// <summary>
	/// _extentsCenter is taken in local space and converted to world space.
	/// </summary>
	public override Vector3 GetHintPosition() {
		return _transform.TransformPoint(_extentsCenter);
	}

    public override void OnThrow(Vector3 force) {
		// The center of mass is set 0.01 above the origin before the base throw or drop runs.
		_rigidbody.centerOfMass = Vector3.up * _massCenterY;
		base.OnThrow(force);
    }

    public override void OnDrop(Vector3 pos) {
		_rigidbody.centerOfMass = Vector3.up * _massCenterY;
		base.OnDrop(pos);
    }

	public override Sprite GetSprite() {
		return ((SpriteRenderer)_renderer).sprite;
	}

	public override void OnHinted(bool state) {
		if (state) {
			// Parents the highlight to the renderer's transform so it follows the sprite, gives it
			// this product's outline, then shows it; unhinting returns it hidden to its default
			// parent.
			_highlight.SetParent(_rendererT);
			_highlight.SetMesh(_meshCenter, _meshVerts);
			_highlight.Show();
		} else {
			_highlight.SetParent(null);
			_highlight.Hide();
		}
    }
}
