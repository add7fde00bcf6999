/*
 * Holds a hint label, plus a speedrun-timer label inside its own container object. Callers show or
 * hide the timer container and push text into either label. Each text update also forces a garbage
 * collection.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenuHint : Panel {

    #region ACTIONS
    [Header("ACTIONS")]
    [SerializeField] private Text _hint_Text;
    #endregion

    #region SPEEDRUN TIMER
    [Header("SPEEDRUN TIMER")]
    [SerializeField] private GameObject _hintSpeedrunTimer_GO;
    [SerializeField] private Text _hintSpeedrunTimer_Text;
    #endregion
    
    public void ShowSpeedrunTimerHint ( bool state ) {
        _hintSpeedrunTimer_GO.SetActive(state);
    }

    public void SetHintSpeedrunTimerText ( string text ) {
        _hintSpeedrunTimer_Text.text = text;
        System.GC.Collect();
    }

    public void SetHintText ( string text ) {
        _hint_Text.text = text;
        System.GC.Collect();
    }
}
