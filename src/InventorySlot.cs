/*
 * Animates one inventory slot. A selection pulse scales the joint transform, and a show factor
 * scales the whole slot. Both are driven from UpdateManually rather than Unity's Update, so the
 * owner must call Init and then UpdateManually on each frame. Select and Deselect only set a
 * state, and the scale change happens over later UpdateManually calls. The two curves are static
 * and shared by every slot, so InitStatic must run before any slot updates. SetItem switches
 * between the item icon and the empty-slot icon.
 */
using UnityEngine;
using UnityEngine.UI;

///<summary>
///Slot Eq
///</summary>
public class InventorySlot : MonoBehaviour
{
    private enum SelectStates
    {
        IDLE,
        ON_SELECTED,
        ON_DESELECTED
    }

    private const float _selectAnimTime = 0.5f;
    /// <summary>
    /// Extra joint scale at full selection: 1 + 0.1 × curve, so a curve value of 1 gives a scale of
    /// 1.1.
    /// </summary>
    private const float _selectAnimScaleDelta = 0.1f;

    private static AnimationCurve _selectCurve;
    private static AnimationCurve _showCurve;

    //Elementy
    [SerializeField] private Image _emptySlotIcon;
    [SerializeField] private Image _itemIcon;
    [SerializeField] private RectTransform _jointT;
    private RectTransform _transform;
    private RectTransform _itemIconT;

    //Inne
    private SelectStates _curSelectState;
    /// <summary>
    /// Selection progress from 0 to 1, kept between calls so that reversing mid-animation continues
    /// from the current scale.
    /// </summary>
    private float _selT;

    public static void InitStatic(AnimationCurve selectCurve, AnimationCurve showCurve)
    {
        _selectCurve = selectCurve;
        _showCurve = showCurve;
    }

    public void Init()
    {
        _transform = GetComponent<RectTransform>();
        _itemIconT = _itemIcon.GetComponent<RectTransform>();

        //Reset
        _itemIcon.enabled = false;
        _emptySlotIcon.enabled = true;
    }

    public void UpdateManually(float showT = 1.0f)
    {
        CheckSelecting();
        CheckShowing(showT);
    }

    private void CheckSelecting()
    {
        switch (_curSelectState)
        {
            case SelectStates.ON_SELECTED: OnSelected(); break;
            case SelectStates.ON_DESELECTED: OnDeselected(); break;
            case SelectStates.IDLE: break;
        }
    }

    /// <summary>
    /// The slot's scale is set to the show curve's value at showT on every call, with showT
    /// defaulting to 1.
    /// </summary>
    private void CheckShowing(float showT)
    {
        //Rescaling
        _transform.localScale = Vector3.one * _showCurve.Evaluate(showT);
    }

    private void OnSelected()
    {
        _selT += Time.deltaTime / _selectAnimTime;
        // Clamped at 1, then the state returns to IDLE and the joint keeps its final scale.
        if (_selT >= 1)
        {
            _selT = 1;
            _curSelectState = SelectStates.IDLE;
        }

        _jointT.localScale = Vector3.one * (1 + _selectAnimScaleDelta * _selectCurve.Evaluate(_selT));
    }

    private void OnDeselected()
    {
        _selT -= Time.deltaTime / _selectAnimTime;
        if (_selT <= 0)
        {
            _selT = 0;
            _curSelectState = SelectStates.IDLE;
        }

        _jointT.localScale = Vector3.one * (1 + _selectAnimScaleDelta * _selectCurve.Evaluate(_selT));
    }

    /// <summary>
    /// Włącza animację selectu
    /// </summary>
    public void Select()
    {
        _curSelectState = SelectStates.ON_SELECTED;
    }

    /// <summary>
    /// Wyłącza animację selectu
    /// </summary>
    public void Deselect()
    {
        _curSelectState = SelectStates.ON_DESELECTED;
    }

    /// <summary>
    /// Aktywuje ustawienie ikonki slotu
    /// </summary>
    /// <param name="s"></param>
    public void SetItem(Sprite s)
    {
        _itemIcon.sprite = s;
        // A null sprite brings back the empty icon, and IsItemIconSet then reports false because
        // it reads the item icon's enabled flag.
        if (s != null)
        {
            _itemIcon.enabled = true;
            _emptySlotIcon.enabled = false;
        }
        else
        {
            _itemIcon.enabled = false;
            _emptySlotIcon.enabled = true;
        }
    }

    /// <summary>
    /// Sprawdza czy ustawiono jakąś ikonę
    /// </summary>
    /// <returns></returns>
    public bool IsItemIconSet()
    {
        return _itemIcon.enabled;
    }

    /// <summary>
    /// Zwraca Vector2 pozycji
    /// </summary>
    /// <returns></returns>
    public Vector2 GetPosition()
    {
        return _transform.anchoredPosition;
    }
}
