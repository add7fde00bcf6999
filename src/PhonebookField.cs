using UnityEngine;
using UnityEngine.UI;

///<summary>
///Pole telefoniczne
///</summary>
public class PhonebookField : MonoBehaviour, ISettings
{
    //Editor
    [SerializeField] private int _typeId = 0;
    [SerializeField] private RectTransform _transform;

    [SerializeField] private Image _bg;
    [SerializeField] private Graphic[] _fgGraphics;
    [SerializeField] private Text _textLeft;
    [SerializeField] private Text _textRight;


    [Space(10)]
    [SerializeField] private Color _chosenColor;
    [SerializeField] private Color _unchosenColor;

    //Cache
    private Transform _parent;

    /// <summary>
    /// Ustawia stan aktywny/nieaktywny
    /// </summary>
    /// <param name="isChosen"></param>
    public void SetState(bool isChosen)
    {
        if (isChosen)
        {
            //bg
            if (_bg != null) _bg.color = _chosenColor;
            //fg
            if (_fgGraphics.Length > 0)
                for (int a = 0; a < _fgGraphics.Length; a++) _fgGraphics[a].color = _unchosenColor;
        }
        else
        {
            //bg
            if (_bg != null) _bg.color = _unchosenColor;
            //fg
            if (_fgGraphics.Length > 0)
                for (int a = 0; a < _fgGraphics.Length; a++) _fgGraphics[a].color = _chosenColor;
        }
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
    /// Ustawia tekst lewego pola
    /// </summary>
    /// <param name="text"></param>
    public void SetTextLeft(string text)
    {
        _textLeft.text = text;
    }

    /// <summary>
    /// Ustawia tekst prawego pola
    /// </summary>
    /// <param name="text"></param>
    public void SetTextRight(string text)
    {
        _textRight.text = text;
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
        // The parent is cached lazily here because this class has no Init.
        if(_parent == null) _parent = _transform.parent;

        // Converts the position to the grandparent's coordinate space, as KeyBindingField does, so
        // fields can be compared for navigation.
        Vector2 position = _parent.TransformPoint(_transform.localPosition);
        position = _parent.parent.InverseTransformPoint(position);

        return position;
    }

    public void OnChosen(bool state, int optionId = 0)
    {
        SetState(state);
    }

    /// <summary>
    /// A phonebook field has no sub-options, so moving next or previous always reports option 0.
    /// </summary>
    public int OnChosen_Next()
    {
        return 0;
    }

    public int OnChosen_Previous()
    {
        return 0;
    }

    public void OnSelect() { }

    public void OnDeselect() { }

    public void SetOptionText(string text) { }

    public void SetBgBarSize(float value) { }

    public void DestroyNow() { }
}
