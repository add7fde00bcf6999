/*
 * A credits row that implements ISettings so it can sit in a settings-style list. Of the interface
 * members, only OnChosen does anything: it passes to SetState, and the others return 0 or do
 * nothing. SetState swaps the two colors between background and foreground, so the chosen row
 * shows an inverted highlight. GetPosition gives the row's position in its grandparent's space.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsField : MonoBehaviour, ISettings {

    /// <summary>
    /// Returned by GetTypeId.
    /// </summary>
    [SerializeField]
    private int _typeId;

    [SerializeField]
    private RectTransform _transform;

    [SerializeField]
    private Image _bg;

    [SerializeField]
    private Graphic[] _fgGraphics;

    [SerializeField]
    private Text _textLeft;
    [SerializeField]
    private Text _textCenter;
    [SerializeField]
    private Text _textRight;

    [Space(10)]
    [SerializeField]
    private Color _chosenColor;
    [SerializeField]
    private Color _unchosenColor;

    private Transform _parent;

    public void SetState(bool isChosen) {
        if (isChosen) {
            // The background is optional and skipped when unassigned; _fgGraphics must still be
            // assigned, since its Length is read.
            if (_bg != null) {
                _bg.color = _chosenColor;
            }
            // Foreground graphics take the opposite color to the background, so text stays
            // readable against either fill.
            if (_fgGraphics.Length > 0) {
                for (int a = 0; a < _fgGraphics.Length; a++) {
                    _fgGraphics[a].color = _unchosenColor;
                }
            }
        } else {
            if (_bg != null) {
                _bg.color = _unchosenColor;
            }
            if (_fgGraphics.Length > 0) {
                for (int a = 0; a < _fgGraphics.Length; a++) {
                    _fgGraphics[a].color = _chosenColor;
                }
            }
        }
    }

    public void SetPosition(Vector2 pos) {
        _transform.anchoredPosition = pos;
    }

    public void SetTextLeft(string text) {
        _textLeft.text = text;
    }

    public void SetTextCenter(string text) {
        _textCenter.text = text;
    }

    public void SetTextRight(string text) {
        _textRight.text = text;
    }

    public int GetTypeId() {
        return _typeId;
    }

    /// <summary>
    /// Caches the parent on first call. It needs both a parent and a grandparent. localPosition is
    /// in parent space, so TransformPoint turns it into world space, then InverseTransformPoint
    /// turns that into grandparent-local coordinates.
    /// </summary>
    public Vector2 GetPosition() {
        if (_parent == null) {
            _parent = _transform.parent;
        }

        Vector2 v = _parent.TransformPoint(_transform.localPosition);

        v = _parent.parent.InverseTransformPoint(v);

        return v;
    }

    public void OnChosen(bool state, int optionId = 0) {
        SetState(state);
    }

    public int OnChosen_Next() {
        return 0;
    }

    public int OnChosen_Previous() {
        return 0;
    }

    public void OnSelect() {

    }

    public void OnDeselect() {

    }

    public void SetOptionText(string text) {

    }

    public void SetBgBarSize(float value) {

    }

    public void DestroyNow() {

    }
}
