/*
 * A vertical button menu for confirming a name, moved through with the horizontal axis using the
 * same press-and-repeat timing as the other menu panels. Show deselects every button, selects the
 * first and moves the pointer to its height. Accept forwards to the selected button's OnClicked,
 * and cancel calls the back callback. OnConfirmClicked and OnRenameClicked are public entry points
 * that call the confirm and rename callbacks given to SetCallbacks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmNamePanel : Panel
{
    [SerializeField]
    private Text _nameText;

    [Space(10)]
    [SerializeField]
    private PauseMenuButton[] _buttons;

    private System.Action _confirmCallback;
    private System.Action _renameCallback;
    private System.Action _backCallback;

    [Space(10)]
    [SerializeField]
    private RectTransform _pointerT;
    private Vector2 _pointerPos;

    private int _curButtonId;

    private Vector3 _lastDir;

    private const float _controlPauseTime = 0.25f;
    private float _controlT;

    public override void Init()
    {
        base.Init();
        // The pointer's starting x is kept; later moves change only its y, so it stays in one
        // column.
        _pointerPos = _pointerT.anchoredPosition;
    }

    public override void Show()
    {
        base.Show();

        for (int i = 0; i < _buttons.Length; i++)
        {
            _buttons[i].SetState(false);
        }

        // A zero timer makes the first frame count as a repeat, but with no input held this moves
        // nothing.
        _controlT = 0f;
        _curButtonId = 0;
        _buttons[_curButtonId].SetState(true);
        _pointerPos.y = _buttons[_curButtonId].GetPosition().y;
        _pointerT.anchoredPosition = _pointerPos;
    }

    private void Update()
    {
        if (IsActive && !_isLocked)
        {
            CheckControls();
        }
    }

    private void CheckControls()
    {
        // fetch inputs
        Vector3 dir = InputManager.GetAxisDirection(true);
        bool hasToAct = false;

        // check timer
        _controlT -= Time.deltaTime / _controlPauseTime;
        if (_controlT <= 0f)
        {
            _controlT += 1;
            hasToAct = true;
        }

        // check navigation
        if (_lastDir.x == 0f
            && dir.x != 0f)
        {
            hasToAct = true;
            _controlT = 1f;
        }
        else
        if (_lastDir.x != 0f)
        {
            if ((_lastDir.x > 0f && dir.x < 0f) || (_lastDir.x < 0f && dir.x > 0f))
            {
                hasToAct = true;
                _controlT = 1f;
            }
        }

        if (hasToAct)
        {
            // A positive x moves to the next button and wraps. With 2 buttons, index 1 moves to 0;
            // a negative x from index 0 moves to 1.
            if (dir.x > 0f)
            {
                _buttons[_curButtonId].SetState(false);
                _curButtonId = (_curButtonId + 1) % _buttons.Length;
                _buttons[_curButtonId].SetState(true);
                _pointerPos.y = _buttons[_curButtonId].GetPosition().y;
                _pointerT.anchoredPosition = _pointerPos;
                AudioManager.instance.PlaySFX(SFX.MENU_DOWN);
            }
            else
            if (dir.x < 0f)
            {
                _buttons[_curButtonId].SetState(false);
                _curButtonId--;
                if (_curButtonId < 0)
                {
                    _curButtonId = (_buttons.Length - 1);
                }
                _buttons[_curButtonId].SetState(true);
                _pointerPos.y = _buttons[_curButtonId].GetPosition().y;
                _pointerT.anchoredPosition = _pointerPos;
                AudioManager.instance.PlaySFX(SFX.MENU_UP);
            }
        }

        _lastDir = dir;

        // check actions
        if (InputManager.CheckButtonDown(InputManager.Action.ACCEPT))
        {
            // What accept does depends entirely on the selected button's OnClicked.
            _buttons[_curButtonId].OnClicked();
            AudioManager.instance.PlaySFX(SFX.MENU_ACCEPT);
        }
        else
        if (InputManager.CheckButtonDown(InputManager.Action.CANCEL))
        {
            // Called without a null check, so SetCallbacks must be done before cancel is pressed.
            _backCallback();
            AudioManager.instance.PlaySFX(SFX.MENU_CANCEL);
        }
    }

    public void SetCallbacks(Action onBack, Action onConfirm, Action onRename)
    {
        _backCallback = onBack;
        _confirmCallback = onConfirm;
        _renameCallback = onRename;
    }

    public void SetName(string name)
    {
        _nameText.text = name;
    }

    public void OnConfirmClicked()
    {
        _confirmCallback();
    }

    public void OnRenameClicked()
    {
        _renameCallback();
    }
}
