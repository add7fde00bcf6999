using UnityEngine;
using UnityEngine.UI;
using System;

///<summary>
///Boks rebindingu
///</summary>
public class KeyBindingField : MonoBehaviour, ISettings
{
    /// <summary>
    /// This type id is returned as-is from GetTypeId for the caller to tell field kinds apart.
    /// </summary>
    [SerializeField] private int _typeId = 0;
    [SerializeField] private RectTransform _transform;
    [SerializeField] private KeyBindingOption[] _keyBindingOptions;
    [SerializeField] private Text _actionText;

    private Action _onSelect;

    private int _curOptionId = 0;

    private InputManager.Action _action;

    private Transform _parent;

    public void Init()
    {
        _parent = _transform.parent;
    }

    /// <summary>
    /// Włącza stan na podstawie id
    /// </summary>
    /// <param name="state"></param>
    /// <param name="optionId"></param>
    private void SetState(bool state, int optionId)
    {
        //wyłączenie
        for(int a = 0; a < _keyBindingOptions.Length; a++)
            _keyBindingOptions[a].SetState(false);

        if (state)
        {
            _curOptionId = optionId;
            _keyBindingOptions[_curOptionId].SetState(state);
        }
    }

    /// <summary>
    /// Ustawia obsługę callbacków
    /// </summary>
    /// <param name="onSelect"></param>
    public void SetCallbacks(Action onSelect)
    {
        _onSelect = onSelect;
    }

    /// <summary>
    /// Ustawia action obsługiwany przez pole
    /// </summary>
    /// <param name="action"></param>
    public void SetAction(InputManager.Action action)
    {
        _action = action;
    }

    /// <summary>
    /// Ustawia tekst akcji
    /// </summary>
    /// <param name="text"></param>
    public void SetActionText(string text)
    {
        _actionText.text = text;
    }

    /// <summary>
    /// Ustawia tekst aktywnej opcji
    /// </summary>
    /// <param name="text"></param>
    public void SetOptionText(string text)
    {
        _keyBindingOptions[_curOptionId].SetOptionText(text);
    }

    /// <summary>
    /// Ustawia tekst opcji o podanym id
    /// </summary>
    /// <param name="text"></param>
    public void SetOptionText(int id, string text)
    {
        _keyBindingOptions[id].SetOptionText(text);
    }

    /// <summary>
    /// Ustawia pozycje po indexach
    /// </summary>
    /// <param name="pos"></param>
    public void SetPosition(Vector2 pos)
    {
        _transform.anchoredPosition = pos;
    }

    /// <summary>
    /// Zwraca id typu
    /// </summary>
    /// <returns></returns>
    public int GetTypeId()
    {
        return _typeId;
    }

    /// <summary>
    /// Zwraca pozycje spatial
    /// </summary>
    /// <returns></returns>
    public Vector2 GetPosition()
    {
        // Converts the position to the coordinate space of the grandparent, so fields under
        // different parents can be compared for spatial navigation.
        Vector2 postion = _parent.TransformPoint(_transform.localPosition);
        postion = _parent.parent.InverseTransformPoint(postion);

        return postion;
    }

    /// <summary>
    /// Zwraca action obsługiwany przez pole
    /// </summary>
    /// <returns></returns>
    public InputManager.Action GetAction()
    {
        return _action;
    }

    /// <summary>
    /// Zwraca obecnie wbraną opcję
    /// </summary>
    /// <returns></returns>
    public int GetOptionId()
    {
        return _curOptionId;
    }

    public void OnChosen(bool state, int optionId = 0)
    {
        SetState(state, optionId);
    }

    public int OnChosen_Next()
    {
        _keyBindingOptions[_curOptionId].SetState(false);

        // Wraps forward, so with 3 options the id goes 2 -> 0. An empty options array makes this a
        // division by zero.
        _curOptionId = ++_curOptionId % _keyBindingOptions.Length;
        _keyBindingOptions[_curOptionId].SetState(true);

        return _curOptionId;
    }

    public int OnChosen_Previous()
    {
        _keyBindingOptions[_curOptionId].SetState(false);

        _curOptionId--;

        // Wraps backward, so going back from 0 with 3 options gives 2.
        if (_curOptionId < 0) _curOptionId = _keyBindingOptions.Length - 1;

        _keyBindingOptions[_curOptionId].SetState(true);

        return _curOptionId;
    }

    public void OnSelect()
    {
        _keyBindingOptions[_curOptionId].SetBindingState(true);
        // The callback must be set through SetCallbacks before selection, or this call throws.
        _onSelect();
    }

    public void OnDeselect()
    {
        _keyBindingOptions[_curOptionId].SetBindingState(false);
    }

    public void DestroyNow() { }

    public void SetBgBarSize(float value) { }
}
