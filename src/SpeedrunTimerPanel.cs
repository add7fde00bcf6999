/*
 * Formats a millisecond count as hours, minutes and seconds with milliseconds, and writes it to
 * the timer text, reusing one StringBuilder.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpeedrunTimerPanel : Panel {
    [SerializeField]
    private Text _timerText;

    private System.Text.StringBuilder _builder;
    private long _h;
    private long _m;
    private float _s;

    public override void Init() {
        base.Init();

        _builder = new System.Text.StringBuilder(10);
    }

    public void SetTime(long time) {
        _builder.Remove(0, _builder.Length);

        // Example: 3723500 gives 1 hour, remainder 123500 gives 2 minutes, remainder 3500 gives
        // 3.5 seconds, shown as "01:02:03.500".
        _h = time / 3600000;
        time = time % 3600000;
        _m = time / 60000;
        time = time % 60000;
        _s = time / 1000f;

        _builder.Append(_h.ToString("00"));
        _builder.Append(':');

        _builder.Append(_m.ToString("00"));
        _builder.Append(':');

        _builder.Append(_s.ToString("00.000"));

        _timerText.text = _builder.ToString();
    }
}
