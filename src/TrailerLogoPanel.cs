/*
 * A trailer overlay whose logo is made of pieces that spin into or out of view one after another
 * in random order; title and other images are switched on and off directly. ShowLogo resets every
 * piece and gives each a start delay from a shuffled order. Update then advances the pieces
 * through OnShowLogo or OnHideLogo. Per-piece arrays hold progress and whether the piece counts as
 * shown. Init sizes them from _logo_Transforms, and _logo_Images needs at least as many entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrailerLogoPanel : Panel {

    private const float _logo_TurnAngle = 360f;
    private const float _logo_TurnTime = 1f;
    private const float _logo_PauseTime = 3f;

    [Space(10)]
    [SerializeField]
    private RectTransform[] _logo_Transforms;
    [SerializeField]
    private Image[] _logo_Images;
    [SerializeField]
    private AnimationCurve _logo_TurnCurve;

    [SerializeField]
    private Image _titleText;
    [SerializeField]
    private Image _outText;
    [SerializeField]
    private Image _humbleText;

    private float[] _logo_Ts;
    private bool[] _logo_isPaused;
    private bool[] _logo_isShown;
    private bool _isShowingLogo;
    private bool _isHidingLogo;

    private List<int> _logoIds;

    private bool _isAnimating;

    public override void Init() {
        base.Init();

        _logo_Ts = new float[_logo_Transforms.Length];
        _logo_isPaused = new bool[_logo_Transforms.Length];
        _logo_isShown = new bool[_logo_Transforms.Length];
        // A scratch list of piece indices, used to draw a random order.
        _logoIds = new List<int>(_logo_Transforms.Length);
    }

    public override void Show() {
        base.Show();
    }

    public override void Hide() {
        base.Hide();
    }

    public void ShowTitleText(bool state) {
        _titleText.enabled = state;
    }

    public void ShowLogo(bool state) {
        if (state) {
            _isHidingLogo = false;
            _isShowingLogo = true;
            // For showing, every piece starts hidden and unflagged so OnShowLogo turns each one
            // in.
            _logoIds.Clear();

            for (int a = 0; a < _logo_Transforms.Length; a++) {
                _logo_Images[a].enabled = false;
                _logo_Transforms[a].localEulerAngles = Vector3.zero;
                _logoIds.Add(a);
                _logo_isShown[a] = false;
            }

            int id;
            int b = 0;
            // Each pass takes a random remaining index. The b-th piece drawn starts at -0.03 × b,
            // so with 10 pieces the last starts 0.27 seconds after the first, at the 1-second turn
            // time.
            while (_logoIds.Count > 0) {
                id = _logoIds[Random.Range(0, _logoIds.Count)];
                _logo_Ts[id] = -b * 0.03f;

                _logoIds.Remove(id);

                b++;
            }
        } else {
            _isShowingLogo = false;
            _isHidingLogo = true;
            _logoIds.Clear();

            // For hiding, every piece starts visible and flagged shown, so OnHideLogo turns each
            // one out from progress 0 or below.
            for (int a = 0; a < _logo_Transforms.Length; a++) {
                _logo_Images[a].enabled = true;
                _logo_Transforms[a].localEulerAngles = Vector3.zero;
                _logoIds.Add(a);
                _logo_isShown[a] = true;
            }

            int id;
            int b = 0;
            while (_logoIds.Count > 0) {
                id = _logoIds[Random.Range(0, _logoIds.Count)];
                _logo_Ts[id] = -b * 0.03f;

                _logoIds.Remove(id);

                b++;
            }
        }
    }

    public void ShowOutText(bool state) {
        _outText.enabled = state;
    }

    public void ShowHumbleText(bool state) {
        _humbleText.enabled = state;
    }

    private void Update() {
        // Unlike the other panels, this runs even while locked.
        if (IsActive) {
            if (_isShowingLogo) {
                OnShowLogo();
            }
            if (_isHidingLogo) {
                OnHideLogo();
            }
        }
    }

    private void OnShowLogo() {
        for (int a = 0; a < _logo_Ts.Length; a++) {
            if (_logo_isShown[a]) {
                continue;
            }

            _logo_Ts[a] += Time.deltaTime / _logo_TurnTime;

            // While showing, a piece turns visible once 0.375 of its turn has passed.
            if ((!_logo_Images[a].enabled) && _logo_Ts[a] >= 0.375f) {
                _logo_Images[a].enabled = true;
            }

            if (_logo_Ts[a] >= 1f) {
                _logo_Ts[a] = 1f;
                _logo_isShown[a] = true;

                _logo_Transforms[a].localEulerAngles = Vector3.zero;
            }

            // The angle is the curve value × 360 degrees about the downward axis; a curve value of
            // 0.5 gives a half turn.
            _logo_Transforms[a].localEulerAngles = _logo_TurnCurve.Evaluate(_logo_Ts[a]) * _logo_TurnAngle * Vector3.down;
        }
    }

    private void OnHideLogo() {
        for (int a = 0; a < _logo_Ts.Length; a++) {
            if (!_logo_isShown[a]) {
                continue;
            }

            _logo_Ts[a] += Time.deltaTime / _logo_TurnTime;

            // While hiding, a piece disappears once 0.675 of its turn has passed.
            if (_logo_Images[a].enabled && _logo_Ts[a] >= 0.675f) {
                _logo_Images[a].enabled = false;
            }

            if (_logo_Ts[a] >= 1f) {
                _logo_Ts[a] = 1f;
                _logo_isShown[a] = false;

                _logo_Transforms[a].localEulerAngles = Vector3.zero;
            }

            _logo_Transforms[a].localEulerAngles = _logo_TurnCurve.Evaluate(_logo_Ts[a]) * _logo_TurnAngle * Vector3.down;
        }

        // Hiding stays on until no piece still counts as shown. Showing has no such end check, so
        // OnShowLogo keeps running but skips finished pieces.
        _isHidingLogo = false;
        for (int a = 0; a < _logo_Ts.Length; a++) {
            if (_logo_isShown[a]) {
                _isHidingLogo = true;
                break;
            }
        }
    }
}
