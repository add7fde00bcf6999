/*
 * Shows two figures that rock back and forth in a loop and fade between clear and black as the
 * panel is shown or hidden. Update drives both only while the panel is active and unlocked. OnMove
 * advances each figure's own looping phase. OnShow or OnHide moves the shared fade value _showT
 * over 0.2 s, and OnHide calls the base Hide once it reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingPanel : Panel
{
    [Header("Kid")]
    [SerializeField]
    Transform _kid_T;
    [SerializeField]
    Image _kid_Image;
    [SerializeField]
    float _moveAngle_Kid = 5f, _moveTime_Kid = 2f, _moveOffset_Kid = -0.3f;
    [Header("Grandma")]
    [SerializeField]
    Transform _grandma_T;
    [SerializeField]
    Image _grandma_Image;
    [SerializeField]
    float _moveAngle_Grandma = 5f, _moveTime_Grandma = 2f;
    [SerializeField]
    float _moveOffset_Grandma;
    [Space(10f)]
    [SerializeField]
    AnimationCurve _moveCurve;
    [SerializeField]
    AnimationCurve _showCurve;

    const float _showTime = 0.2f;

    float _kidMoveT;
    float _grandmaMoveT;
    float _showT;
    bool _isShowing, _isHiding;

    void Update()
    {
        if (IsActive && !_isLocked)
        {
            OnMove();
            if (_isShowing)
                OnShow();
            else if (_isHiding)
                OnHide();
        }
    }

    void OnShow()
    {
        _showT += Time.deltaTime / _showTime;
        if (_showT >= 1f)
        {
            _showT = 1f;
            _isShowing = false;
        }

        _kid_Image.color = Color.Lerp(Color.clear, Color.black, _showCurve.Evaluate(_showT));
        _grandma_Image.color = Color.Lerp(Color.clear, Color.black, _showCurve.Evaluate(_showT));
    }

    void OnHide()
    {
        _showT -= Time.deltaTime / _showTime;
        if (_showT <= 0f)
        {
            _showT = 0f;
            _isHiding = false;
            Hide();
        }

        _kid_Image.color = Color.Lerp(Color.clear, Color.black, _showCurve.Evaluate(_showT));
        _grandma_Image.color = Color.Lerp(Color.clear, Color.black, _showCurve.Evaluate(_showT));
    }

    void OnMove()
    {
        // Subtracting 1 instead of resetting carries the overshoot over, so each loop lasts
        // exactly its move time.
        _kidMoveT += Time.deltaTime / _moveTime_Kid;
        if (_kidMoveT >= 1f)
            _kidMoveT -= 1f;

        _grandmaMoveT += Time.deltaTime / _moveTime_Grandma;
        if (_grandmaMoveT >= 1f)
            _grandmaMoveT -= 1f;

        // The curve value is shifted to the range -0.5 to 0.5 and scaled by twice the angle. With
        // an angle of 5, curve 0 gives -5°, 0.5 gives 0° and 1 gives +5° about z.
        _kid_T.localRotation = Quaternion.Euler((_moveCurve.Evaluate(_kidMoveT) - 0.5f) * _moveAngle_Kid * 2f * Vector3.forward);
        _grandma_T.localRotation = Quaternion.Euler((_moveCurve.Evaluate(_grandmaMoveT) - 0.5f) * _moveAngle_Grandma * 2f * Vector3.forward);
    }

    public override void Init()
    {
        base.Init();
        _kidMoveT = _moveOffset_Kid;
        _grandmaMoveT = _moveOffset_Grandma;
    }

    public void Show(bool withAnim)
    {
        base.Show();
        // Without animation the figures go straight to black; with it they start clear and OnShow
        // fades them in.
        if (withAnim)
        {
            _showT = 0f;
            _isShowing = true;
            _isHiding = false;
            _kid_Image.color = Color.clear;
            _grandma_Image.color = Color.clear;
        }
        else
        {
            _showT = 1f;
            _isShowing = false;
            _isHiding = false;
            _kid_Image.color = Color.black;
            _grandma_Image.color = Color.black;
        }
    }

    public void Hide(bool withAnim)
    {
        // The animated path starts the fade-out from full black. The panel stays active until
        // OnHide brings _showT to zero and calls the base Hide.
        if (withAnim)
        {
            _showT = 1f;
            _isShowing = false;
            _isHiding = true;
            _kid_Image.color = Color.black;
            _grandma_Image.color = Color.black;
        }
        else
        {
            _kid_Image.color = Color.clear;
            _grandma_Image.color = Color.clear;
            Hide();
        }
    }
}
