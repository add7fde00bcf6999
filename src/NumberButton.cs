/*
 * Slides one keypad button up from its rest position when chosen and back down when unchosen,
 * driven by Unity's per-frame Update. Init must run first, since it caches the transform and the
 * rest position that every movement and GetPosition measure from. Choosing and unchoosing share
 * one progress value, so reversing mid-slide continues from the current offset.
 */
using UnityEngine;

///<summary>
///Buton klawiatury używany do wpisywania kodu kłódki
///</summary>
public class NumberButton : MonoBehaviour
{
    private static Color _unlockedBgColor = Color.white;
    private static Color _lockedBgColor = Color.black;

    /// <summary>
    /// Seconds for a full slide; each frame adds deltaTime / 0.25 to the progress.
    /// </summary>
    private const float _chooseTime = 0.25f;

    private const float _chooseDelta_Width = 0.15f;
    /// <summary>
    /// Upward offset at full progress; at a progress of 0.5 the button sits 5 units above rest.
    /// </summary>
    private const float _chooseDelta_Y = 10f;

    public int Id;

    [Space(10)]
    [SerializeField] private RectTransform _bg_T;

    //Komponenty
    private RectTransform _transform;
    //Domyślna wielkocs/pozycja
    private Vector2 _initialPos;

    //Stany
    private bool _isUnlocked;
    private bool _isChoosing;
    private bool _isUnchoosing;

    /// <summary>
    /// Zwraca wysokość
    /// </summary>
    public float Height
    {
        get { return _transform.sizeDelta.y; }
    }

    /// <summary>
    /// Zwraca czy przycisk jest odblokowany
    /// </summary>
    public bool IsUnlocked
    {
        get { return _isUnlocked; }
    }

    private float _chooseT;

    public void Init()
    {
        _transform = GetComponent<RectTransform>();
        _initialPos = _transform.anchoredPosition;
    }

    private void Update()
    {
        // SetChosen always clears the opposite flag, so only one direction runs at a time.
        if (_isChoosing) OnChoose();
        else if (_isUnchoosing) OnUnchoose();
    }

    private void OnChoose()
    {
        _chooseT += Time.deltaTime / _chooseTime;
        if (_chooseT >= 1)
        {
            _isChoosing = false;
            _chooseT = 1;
        }
        _transform.anchoredPosition = _initialPos + Vector2.up * _chooseT * _chooseDelta_Y;
    }

    private void OnUnchoose()
    {
        _chooseT -= Time.deltaTime / _chooseTime;
        if (_chooseT <= 0)
        {
            _isUnchoosing = false;
            _chooseT = 0;
        }
        _transform.anchoredPosition = _initialPos + Vector2.up * _chooseT * _chooseDelta_Y;
    }

    /// <summary>
    /// Snaps back to rest but leaves _chooseT as it is. After a full choose, a later
    /// SetChosen(true) reaches the raised position on its first frame.
    /// </summary>
    public void Reset()
    {
        _isChoosing = false;
        _isUnchoosing = false;
        _transform.anchoredPosition = _initialPos;
    }

    /// <summary>
    /// Ustawia stan wyboru
    /// </summary>
    /// <param name="state"></param>
    public void SetChosen(bool state)
    {
        if (state)
        {
            _isChoosing = true;
            _isUnchoosing = false;
        }
        else
        {
            _isChoosing = false;
            _isUnchoosing = true;
        }
    }

    /// <summary>
    /// Zwraca pozycje spatial
    /// </summary>
    /// <returns></returns>
    public Vector2 GetPosition()
    {
        // Returns the rest position rather than the animated one, so raising the button does not
        // move it.
        return _initialPos;
    }
}
