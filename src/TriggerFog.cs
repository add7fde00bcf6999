/*
 * Blends fog with the player's position across a box: as the player moves along x from the box's
 * minimum to its maximum, fog density follows a curve and the border material's alpha follows its
 * complement. On leaving the box the values snap to full fog or none, depending on which x end was
 * passed. SetPlayer must be called before the first Update, since the position is read every
 * frame.
 */
using UnityEngine;

public class TriggerFog : MonoBehaviour
{
    // CONSTS
    private const string _matColor_Name = "_Color";
    private const float _fogDensity = 0.04f;
    private const float _borderAlpha_Max = 1f;


    // COMPONENTS & REFERENCES
    [SerializeField]
    private Material _fogBorder_Mat;

    [SerializeField]
    private Transform _trigger_T;
    [SerializeField]
    private CenterSize_Box _trigger_Box;

    [SerializeField]
    private AnimationCurve _fogCurve;

    private Player _player;

    // FIELDS
    private bool _isTrackingPlayer;

    private float _startPoint_X;
    private float _endPoint_X;

    private Color _matColor;

    private Vector3 _playerPos;

    private bool _wasInside;

    private float _t;
    private float _curveValue;


    // UNITY RUNTIME FUNCTIONS ---

    private void OnDrawGizmos()
    {
        _trigger_Box.OnDrawGizmos();
    }

    private void Awake()
    {
        _trigger_Box.Init();

        _startPoint_X = _trigger_Box.MinPoint.x;
        _endPoint_X = _trigger_Box.MaxPoint.x;

        _matColor = _fogBorder_Mat.GetColor(_matColor_Name);
        _matColor.a = 1f;
        _fogBorder_Mat.SetColor(_matColor_Name, _matColor);
    }

    private void Update()
    {
        OnTrackingPlayer();
    }


    // CUSTOM FUNCTIONS ---

    private void OnTrackingPlayer()
    {
        _playerPos = _player.GetPosition();

        // Leaving through a side other than the x ends keeps the last values set inside.
        if (!_trigger_Box.IsInside(_playerPos))
        {
            // _wasInside makes the exit values apply once per exit, not every frame outside.
            if (_wasInside)
            {
                _wasInside = false;

                if (_playerPos.x >= _endPoint_X)
                {
                    RenderSettings.fogDensity = _fogDensity;

                    _matColor.a = 0f;
                    _fogBorder_Mat.SetColor(_matColor_Name, _matColor);
                }
                else if (_playerPos.x <= _startPoint_X)
                {
                    RenderSettings.fogDensity = 0f;

                    _matColor.a = 1f;
                    _fogBorder_Mat.SetColor(_matColor_Name, _matColor);
                }
            }
            return;
        }

        _t = Mathf.InverseLerp(_startPoint_X, _endPoint_X, _playerPos.x);
        _curveValue = _fogCurve.Evaluate(_t);

        // Midway along x, _t is 0.5; if the curve gives 0.5 there, density becomes 0.02 and border
        // alpha 0.5.
        RenderSettings.fogDensity = _curveValue * _fogDensity;

        _matColor.a = (1f - _curveValue) * _borderAlpha_Max;
        _fogBorder_Mat.SetColor(_matColor_Name, _matColor);

        _wasInside = true;
    }


    // PUBLIC MEMBERS
    public void SetPlayer(Player player)
    {
        _player = player;
    }

    public void SetTransparent(bool state)
    {
        // Only the border alpha changes; while the player is inside the box, the next update
        // overwrites it.
        if (state)
        {
            _matColor.a = 0f;
        }
        else
        {
            _matColor.a = 1f;
        }

        _fogBorder_Mat.SetColor(_matColor_Name, _matColor);
    }
}
