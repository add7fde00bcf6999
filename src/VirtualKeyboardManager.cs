using UnityEngine.UI;

/// <summary>
/// Static owner of the on-screen keyboard: it hands the KeyboardPanel its letters and callbacks and
/// types into the InputField it was activated for.
/// </summary>
public static class VirtualKeyboardManager
{
    #region Var Declarations..
    /// <summary>
    /// Three rows of ten keys each; the index of a letter is the id the panel reports.
    /// </summary>
    static readonly string[] _lettersLower = {
        "q", "w", "e", "r", "t", "y", "u", "i", "o", "p",
        "a", "s", "d", "f", "g", "h", "j", "k", "l", "-",
        "z", "x", "c", "v", "b", "n", "m", ".", "'", "!"
    };
    static readonly string[] _lettersUpper = {
        "Q", "W", "E", "R", "T", "Y", "U", "I", "O", "P",
        "A", "S", "D", "F", "G", "H", "J", "K", "L", "-",
        "Z", "X", "C", "V", "B", "N", "M", ".", "'", "!"
    };

    static KeyboardPanel _keyboardPanel;

    static bool _isInitialized = false;
    static bool _isUpper;

    static InputField _inputField;
    /// <summary>
    /// The field's text when the keyboard opened; cancel puts it back.
    /// </summary>
    static string _startText;
    static System.Action _closeCallback;

    public static bool IsInitialized { get { return _isInitialized; } }
    #endregion

    public static void Init()
    {
        _isUpper = false;
        _isInitialized = true;
    }

    public static void SetUI(KeyboardPanel keyboardPanel, GUIHandler guiHandler)
    {
        _keyboardPanel = keyboardPanel;

        _keyboardPanel.SetCallbacks(OnCaps, OnAccept, OnCancel, OnLetter, OnBackspace, OnClose);
        _keyboardPanel.SetKeyboard(_isUpper ? _lettersUpper : _lettersLower);
    }

    /// <summary>
    /// Shows the keyboard typing into inputField; onClose is called once it is hidden again.
    /// </summary>
    public static void Activate(InputField inputField, System.Action onClose)
    {
        _inputField = inputField;
        _startText = inputField.text;
        _closeCallback = onClose;

        _keyboardPanel.Show();
    }

    #region Callbacks..
    static void OnCaps()
    {
        _isUpper = !_isUpper;
        _keyboardPanel.SetKeyboard(_isUpper ? _lettersUpper : _lettersLower);
    }

    static void OnLetter(int id)
    {
        _inputField.text += _isUpper ? _lettersUpper[id] : _lettersLower[id];
    }

    static void OnBackspace()
    {
        if (_inputField.text.Length > 0)
            _inputField.text = _inputField.text.Substring(0, _inputField.text.Length - 1);
    }

    static void OnAccept()
    {
        OnClose();
    }

    static void OnCancel()
    {
        _inputField.text = _startText;
        OnClose();
    }

    static void OnClose()
    {
        _keyboardPanel.Hide();
        _closeCallback();
    }
    #endregion
}
