/*
 * Builds a vertical list of credits lines and lets the player step through them, moving a pointer
 * and sliding the foreground camera to follow. AddCreditsField instantiates one prefab per line,
 * stacks it below the previous one and appends it to _fields, so it must run after Init and before
 * Show, which indexes _fields. Each frame while the panel is active and unlocked, Update runs
 * CheckControls, which moves the selection and sets a camera target, then OnCameraTransition eases
 * the camera toward that target. Cancel invokes the callback given to SetCallbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CreditsSettingsPanel : Panel
{
    #region FIELDS

    #region Constant

    /// <summary>
    /// Seconds between auto-repeat steps while a direction is held; CheckControls divides deltaTime
    /// by it, so _controlT falls from 1 to 0 over this time.
    /// </summary>
    private const float _controlPauseTime = 0.25f;
    private const float _defKeyBindingFieldPos_Y = -50f;
    private const float _creditsFieldHeight = 100f;
    /// <summary>
    /// Fraction of the remaining distance the camera covers each frame in OnCameraTransition.
    /// </summary>
    private const float _transitionCoef = 0.2f;

    #endregion      // Constant ----------

    #region Serialized

    [SerializeField]
    private Transform _creditsContainer_T;
    [SerializeField]
    private GameObject _creditsField_Prefab;
    [Space(10f)]
    [SerializeField]
    private RectTransform _pointerT;

    #endregion      // Serialized --------

    /// <summary>
    /// _lastFieldId lets CheckControls recompute the camera target only on frames where the
    /// selection changed.
    /// </summary>
    private int _lastFieldId, _curFieldId;
    private Vector3 _lastDir;
    private float _controlT;
    private Vector2 _pointerPos;

    // Temp references
    private GameObject _tGO;
    private CreditsField _tCreditsField;
    /// <summary>
    /// Running layout cursor for AddCreditsField; it starts at 0 and only decreases, so each new
    /// field lands below all earlier ones.
    /// </summary>
    private float _curCreditsFieldPos_Y;

    /// <summary>
    /// Camera target in this panel's local space; only y is ever written, so x and z stay 0.
    /// </summary>
    private Vector3 _transPoint;

    private List<ISettings> _fields;

    private Action _backCallback;

    #endregion      // FIELDS ------------

    #region MONOBEHAVIOUR METHODS

    #region Loop

    private void Update()
    {
        if (!IsActive || _isLocked) return;
        CheckControls();
        OnCameraTransition();
    }

    #endregion      // Loop ------------

    #endregion      // MONOBEHAVIOUR METHODS ------------

    #region PUBLIC METHODS

    public override void Init()
    {
        base.Init();

        _fields = new List<ISettings>();

        _pointerPos = _pointerT.anchoredPosition;
    }

    public override void Show()
    {
        base.Show();

        // Set Initial Control Field
        _fields[_curFieldId].OnChosen(false, 0);
        // The field left chosen from the previous visit is deselected just above; selection then
        // restarts at the first field, so _fields must hold at least one entry here.
        _curFieldId = 0;

        // Zero makes the first CheckControls frame count as a repeat step, so a direction already
        // held acts at once.
        _controlT = 0f;

        _fields[_curFieldId].OnChosen(true, 0);
        SetPointerPosition(_fields[_curFieldId].GetPosition().y);
    }

    public void SetCallbacks(Action onBack)
    {
        _backCallback = onBack;
    }

    public void AddCreditsField(CreditsSettingsManager.CreditsLine line)
    {
        _tGO = Instantiate(_creditsField_Prefab, _creditsContainer_T);

        _tCreditsField = _tGO.GetComponent<CreditsField>();

        // Example: with the cursor at 0, spaceheight_pre 20 and spaceheight_post 10, the field
        // sits at y = -20 and the cursor ends at -130 (20 + 10 + 100) for the next line.
        _curCreditsFieldPos_Y -= line.spaceheight_pre;

        // Set Position
        _tCreditsField.SetPosition(new Vector2(0f, _curCreditsFieldPos_Y));

        _curCreditsFieldPos_Y -= line.spaceheight_post;
        _curCreditsFieldPos_Y -= _creditsFieldHeight;

        _tCreditsField.SetTextLeft(line.text_left);
        _tCreditsField.SetTextCenter(line.text_center);
        _tCreditsField.SetTextRight(line.text_right);

        // Order of addition is the navigation order CheckControls uses.
        _fields.Add(_tCreditsField);
    }

    #endregion      // PUBLIC METHODS --------

    #region PRIVATE METHODS

    private void CheckControls()
    {
        Vector3 dir = InputManager.GetAxisDirection(true);

        bool check = false;

        // At 60 fps each frame subtracts about 0.067, so a held direction fires every 15 frames
        // (0.25 s); adding 1 instead of setting 1 keeps the leftover fraction.
        _controlT -= Time.deltaTime / _controlPauseTime;
        if (_controlT <= 0f)
        {
            _controlT++;
            check = true;
        }

        // A fresh press or a reversal on either axis fires at once and restarts the repeat delay,
        // so taps respond immediately.
        if (_lastDir.x == 0f && dir.x != 0f)
        {
            check = true;
            _controlT = 1f;
        }
        else if (_lastDir.x != 0f)
        {
            if (_lastDir.x > 0f && dir.x < 0f ||
                _lastDir.x < 0f && dir.x > 0f)
            {
                check = true;
                _controlT = 1f;
            }
        }

        if (_lastDir.y == 0f && dir.y != 0f)
        {
            check = true;
            _controlT = 1f;
        }
        else if (_lastDir.y != 0f)
        {
            if (_lastDir.y > 0f && dir.y < 0f ||
               _lastDir.y < 0f && dir.y > 0f)
            {
                check = true;
                _controlT = 1f;
            }
        }

        if (check)
        {
            // X is tested before y, so a diagonal moves between fields and ignores the vertical
            // part; right wraps, e.g. with 3 fields index 2 becomes (2 + 1) % 3 = 0.
            if (dir.x > 0f)
            {
                _fields[_curFieldId].OnChosen(false, 0);
                _curFieldId = (_curFieldId + 1) % _fields.Count;
                _fields[_curFieldId].OnChosen(true, 0);
                SetPointerPosition(_fields[_curFieldId].GetPosition().y);
                AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
            }
            else if (dir.x < 0f)
            {
                _fields[_curFieldId].OnChosen(false, 0);
                _curFieldId--;
                // Moving left from index 0 wraps to the last field.
                if (_curFieldId < 0) _curFieldId = _fields.Count - 1;
                _fields[_curFieldId].OnChosen(true, 0);
                SetPointerPosition(_fields[_curFieldId].GetPosition().y);
                AudioManager.instance.PlaySFX(SFX.MENU_UP);
            }
            else if (dir.y > 0f)
            {
                // Vertical input goes to the chosen field itself, which decides what next and
                // previous mean.
                _fields[_curFieldId].OnChosen_Next();
                AudioManager.instance.PlaySFX(SFX.MENU_UP);
            }
            else if (dir.y < 0f)
            {
                _fields[_curFieldId].OnChosen_Previous();
                AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
            }
        }

        // The first four fields keep the camera at the panel origin; from the fifth on, the target
        // follows the chosen field's y so it stays in view.
        if (_curFieldId != _lastFieldId)
        {
            if (_curFieldId < 4) _transPoint.y = 0f;
            else _transPoint.y = _fields[_curFieldId].GetPosition().y;
        }

        // Stored for next frame's press and reversal tests.
        _lastDir = dir;
        _lastFieldId = _curFieldId;

        // Cancel is read after navigation and needs _backCallback set through SetCallbacks.
        if (InputManager.CheckButtonDown(InputManager.Action.CANCEL))
        {
            _backCallback();
            AudioManager.instance.PlaySFX(SFX.MENU_CANCEL);
        }
    }

    private void OnCameraTransition()
    {
        // Lerping toward the target each frame gives exponential easing: after n frames 0.8^n of
        // the gap remains, about 11% after 10 frames, so the speed depends on frame rate.
        GUIHandler.CameraFgTransform.position = Vector3.Lerp(
            GUIHandler.CameraFgTransform.position,
            _transform.TransformPoint(_transPoint),
            _transitionCoef);
    }

    /// <summary>
    /// Changes only the pointer's y; x keeps the value read in Init.
    /// </summary>
    private void SetPointerPosition(float posY)
    {
        _pointerPos.y = posY;
        _pointerT.anchoredPosition = _pointerPos;
    }

    #endregion      // PRIVATE METHODS ------------
}
