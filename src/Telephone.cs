/*
 * A usable phone whose receiver moves between a default point and a call point. Use opens
 * TelephoneManager's UI for this phone, starts lifting the receiver and keeps the outline lit with
 * hints blocked. Unuse starts putting the receiver back and releases the hint. Lifting and putting
 * back share _recT, which runs from 0 to 1 and back over half a second, so reversing partway
 * continues from the current point. PlayNewDialogLineAnimation bobs the receiver upward from the
 * last animated position.
 */
using UnityEngine;

public class Telephone : UsableObject
{
    private const float _receiverTime = 0.5f;
    private const float _newLineTime = 0.5f;

    [SerializeField]
    private Transform _receiver_T = default;
    [SerializeField]
    private Transform _receiver_TalkPoint = default;

    [SerializeField]
    private AnimationCurve _receiver_TakeCurve = default;
    [SerializeField]
    private AnimationCurve _receiver_NewDialogLine_Curve = default;
    [SerializeField]
    private float _receiver_NewDialogLine_Height = default;

    [Space(10)]
    [SerializeField]
    private Transform _receiver_DefaultPoint = default;
    [SerializeField]
    private Transform _receiver_CallPoint = default;

    private bool _isTakingReceiver;
    private bool _isPuttingBackReceiver;
    private bool _isNewLine;

    private float _recT;
    private float _lineT;
    private float _lineY;

    private Vector3 _rPos;
    private Vector3 _rTakePos;

    private void Awake()
    {
        // This sets the base position for a dialog-line bob that plays before the receiver has
        // ever moved.
        _rTakePos = _receiver_T.position;
    }

    private void Update()
    {
        if (_isTakingReceiver)
            OnTakeReceiver();
        else if (_isPuttingBackReceiver)
            OnPutBackReceiver();

        // The bob runs after the lift step, which refreshes _rTakePos, so the bob offsets the
        // freshly moved position instead of replacing it.
        if (_isNewLine)
            OnNewDialogLine();
    }

    public override void Use(Transform joint = default)
    {
        base.Use(joint);

        TelephoneManager.ShowTelephoneUI(this);
        TakeReceiver();
        _isHintBlocked = true;
        // The hint is blocked but the outline is forced on, so the phone stays highlighted for the
        // whole call.
        OnHinted(true);
    }

    private void TakeReceiver()
    {
        _isPuttingBackReceiver = false;
        _isTakingReceiver = true;
    }

    private void PutBackReceiver()
    {
        _isPuttingBackReceiver = true;
        _isTakingReceiver = false;
    }

    private void OnTakeReceiver()
    {
        // With _receiverTime 0.5, a quarter of a second moves _recT from 0 to 0.5.
        _recT += Time.deltaTime / _receiverTime;
        if (_recT >= 1f)
        {
            _recT = 1f;
            _isTakingReceiver = false;
        }
        _receiver_T.position = Vector3.Lerp(_receiver_DefaultPoint.position, _receiver_CallPoint.position, _receiver_TakeCurve.Evaluate(_recT));
        _receiver_T.forward = Vector3.Lerp(_receiver_DefaultPoint.forward, _receiver_CallPoint.forward, _receiver_TakeCurve.Evaluate(_recT));

        _rTakePos = _receiver_T.position;
    }

    private void OnPutBackReceiver()
    {
        _recT -= Time.deltaTime / _receiverTime;
        if (_recT <= 0f)
        {
            _recT = 0f;
            _isPuttingBackReceiver = false;
            // The hang-up sound plays only once the receiver is fully back, when _recT reaches 0.
            AudioManager.instance.PlaySFX(SFX.PHONE_HANG);
        }
        _receiver_T.position = Vector3.Lerp(_receiver_DefaultPoint.position, _receiver_CallPoint.position, _receiver_TakeCurve.Evaluate(_recT));
        _receiver_T.forward = Vector3.Lerp(_receiver_DefaultPoint.forward, _receiver_CallPoint.forward, _receiver_TakeCurve.Evaluate(_recT));

        _rTakePos = _receiver_T.position;
    }

    private void OnNewDialogLine()
    {
        _lineT += Time.deltaTime / _newLineTime;
        if (_lineT >= 1f)
            _isNewLine = false;
        // The height is scaled by the curve, so a height of 0.1 and a curve value of 0.5 lift the
        // receiver 0.05 units above _rTakePos.
        _lineY = _receiver_NewDialogLine_Height * _receiver_NewDialogLine_Curve.Evaluate(_lineT);

        _rPos = _rTakePos;
        _rPos.y += _lineY;
        _receiver_T.position = _rPos;
    }

    public void PlayNewDialogLineAnimation()
    {
        _isNewLine = true;
        // This restarts the bob from zero even if one is already playing.
        _lineT = 0f;
    }

    public Vector3 GetTalkPoint()
    {
        return _receiver_TalkPoint.position;
    }

    public void Unuse()
    {
        PutBackReceiver();
        _isHintBlocked = false;
        OnHinted(false);
    }
}
