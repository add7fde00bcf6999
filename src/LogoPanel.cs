/*
 * Fades one logo at a time from transparent to opaque white over _showTime along a curve, after
 * Init has made every logo transparent.
 */
using System.Collections; using System.Collections.Generic; using UnityEngine; using UnityEngine.UI;

public class LogoPanel : Panel
{
    [SerializeField]
    float _showTime = 1f;
    [SerializeField]
    Image[] _logos;
    [SerializeField]
    AnimationCurve _showCurve;

    bool    _isShowingLogo;
    int     _curLogoId;
    float   _t;
    Color   _color = Color.white;

    public override void Init()
    {
        base.Init();
        _color.a = 0f;
        for (int i = 0; i < _logos.Length; i++)
        {
            _logos[i].color = _color;
        }
    }

    void Update()
    {
        if (IsActive && _isShowingLogo)
        {
            OnShowLogo();
        }
    }

    void OnShowLogo()
    {
        _t += Time.deltaTime / _showTime;
        if (_t >= 1f)
        {
            _t = 1f;
            _isShowingLogo = false;
        }
        _color.a = Mathf.Lerp(0f, 1f, _showCurve.Evaluate(_t));
        _logos[_curLogoId].color = _color;
    }

    public void ShowLogo(int id)
    {
        // id must index _logos. Starting another logo mid-fade leaves the previous one at its
        // partial alpha.
        _curLogoId = id;
        _t = 0f;
        _isShowingLogo = true;
    }
}
