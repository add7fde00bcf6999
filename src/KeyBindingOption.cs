/*
 * Colors one key-binding option box in three looks: chosen, unchosen and waiting for a key.
 * SetState swaps the two colors between the background and the foreground graphics, so a chosen
 * box is drawn inverted. SetBindingState paints the background with the bind color.
 */
using UnityEngine;
using UnityEngine.UI;

///<summary>
///Boks rebindingu
///</summary>
public class KeyBindingOption : MonoBehaviour
{
    [SerializeField] private Image _bg;
    [SerializeField] private Graphic[] _fgGraphics;
    [SerializeField] private Text _optionText;

    [Space(10)]
    [SerializeField] private Color _chosenColor;
    [SerializeField] private Color _unchosenColor;

    [SerializeField] private Color _bindColor;

    /// <summary>
    /// Ustawia stan aktywny/nieaktywny
    /// </summary>
    /// <param name="state"></param>
    public void SetState(bool state)
    {
        if (state)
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
    /// Ustawia stan bindowania
    /// </summary>
    /// <param name="state"></param>
    public void SetBindingState(bool state)
    {
        //bg
        if(state)
            _bg.color = _bindColor;
        else
            _bg.color = _chosenColor;

        // While binding, the foreground takes the chosen color. When binding ends, the look
        // matches SetState(true). Unlike SetState, this path needs _bg to be assigned.
        for (int a = 0; a < _fgGraphics.Length; a++)
        {
            if(state)
                _fgGraphics[a].color = _chosenColor;
            else
                _fgGraphics[a].color = _unchosenColor;
        }
    }

    /// <summary>
    /// Ustawia tekst
    /// </summary>
    /// <param name="text"></param>
    public void SetOptionText(string text)
    {
        _optionText.text = text;
    }
}
