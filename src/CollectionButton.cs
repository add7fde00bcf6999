/*
 * A collection grid entry that slides upward when chosen and back down when unchosen, and shows
 * either its portrait or an unknown mark depending on lock state. Init records the anchored
 * position as the rest point. Update moves one progress value, _chooseT, between 0 and 1 over 0.25
 * seconds, and the entry sits that fraction of 30 units above rest. SetChosen only flips the
 * direction flags, so reversing partway continues from the current height.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectionButton : MonoBehaviour {

    private const float _chooseTime = 0.25f;
    private const float _chooseDelta_Y = 30f;

    private static Color _unlockedBgColor = new Color32(235, 235, 235, 255);
    private static Color _lockedBgColor = Color.black;

    public int CharacterId;

    [Space(10)]
    [SerializeField]
    private Image _bg;
    [SerializeField]
    private Image _portrait;
    [SerializeField]
    private Image _unknownMark;

    private RectTransform _transform;

    private Vector2 _initialPos;

    private bool _isUnlocked;
    private bool _isChoosing;
    private bool _isUnchoosing;
    private float _chooseT;

    public float Height {
        get {
            return _transform.sizeDelta.y;
        }
    }

    public bool IsUnlocked {
        get {
            return _isUnlocked;
        }
    }

    public void Init() {
        _transform = GetComponent<RectTransform>();

        _initialPos = _transform.anchoredPosition;
    }

    private void Update() {
        if (_isChoosing) {
            OnChoose();
        } else if (_isUnchoosing) {
            OnUnchoose();
        }
    }

    private void OnChoose() {
        // At 60 frames per second each step adds about 0.0167 / 0.25 ≈ 0.067, so a full rise takes
        // about 15 frames.
        _chooseT += Time.deltaTime / _chooseTime;

        if (_chooseT >= 1f) {
            _isChoosing = false;
            _chooseT = 1f;
        }

        // Example: _chooseT 0.5 places the entry 15 units above its rest position.
        _transform.anchoredPosition = _initialPos + Vector2.up * _chooseT * _chooseDelta_Y;
    }

    private void OnUnchoose() {
        _chooseT -= Time.deltaTime / _chooseTime;

        if (_chooseT <= 0f) {
            _isUnchoosing = false;
            _chooseT = 0f;
        }

        _transform.anchoredPosition = _initialPos + Vector2.up * _chooseT * _chooseDelta_Y;
    }

    /// <summary>
    /// Clears both flags and snaps to rest.
    /// </summary>
    public void Reset() {
        _isChoosing = false;
        _isUnchoosing = false;

        _transform.anchoredPosition = _initialPos;
    }

    public void SetChosen(bool state) {
        if (state) {
            _isChoosing = true;
            _isUnchoosing = false;
        } else {
            _isChoosing = false;
            _isUnchoosing = true;
        }
    }

    public void SetUnlocked(bool state) {
        _isUnlocked = state;
        if (state) {
            _bg.color = _unlockedBgColor;
            _unknownMark.enabled = false;
            _portrait.enabled = true;
        } else {
            _bg.color = _lockedBgColor;
            _unknownMark.enabled = true;
            _portrait.enabled = false;
        }
    }

    /// <summary>
    /// Returns the rest position, not the current animated one.
    /// </summary>
    public Vector2 GetPosition() {
        return _initialPos;
    }
}
