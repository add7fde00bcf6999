/*
 * Tilts a sprite object from side to side about its z axis while it sways, and turns it about its
 * y axis on request, each driven frame by frame by an animation curve. Update does nothing while
 * inactive, and a running turn takes priority, so swaying pauses until the turn ends. Both effects
 * are applied on top of _initialRotation, which StartMoving and Turn capture and which a finished
 * turn replaces with its end rotation. Start must run before StartMoving or Turn, since those read
 * _transform set in Init.
 */
using UnityEngine;

public class CreditsCharacter : MonoBehaviour
{
    [SerializeField]
    private float _moveTiltTime = 2.0f;
    [SerializeField]
    private float _moveTiltAngle = 5.0f;
    [SerializeField]
    private float _tileTimeOffset;
    [SerializeField]
    private AnimationCurve _moveTiltCurve;
    [SerializeField]
    private AnimationCurve _turnCurve;

    private SpriteRenderer _renderer;
    private Transform _transform;

    private float _moveT;
    private bool _isMoving;
    private bool _hasStopped;

    private bool _isTurning;
    private Quaternion _initialRotation;
    private float _turnT;
    private float _turnTime;
    private float _turnAngle;

    private float _tiltTimeCoef;

    private bool _isActive;

    private void Start()
    {
        this.Init();
    }

    private void Init()
    {
        this._renderer = this.GetComponent<SpriteRenderer>();
        this._transform = this.transform;

        this._isActive = true;
    }

    private void Update()
    {
        if (!this._isActive)
        {
            return;
        }

        if (this._isTurning)
        {
            this.OnTurn();
        }

        else if (this._isMoving)
        {
            this.OnMove();
        }
    }

    private void OnTurn()
    {
        // Progress is normalised by the turn duration, e.g. time 2 at 60 frames per second adds
        // about 0.0083 per frame, reaching 1 after roughly 120 frames.
        this._turnT += Time.deltaTime / this._turnTime;
        if (this._turnT >= 1.0f)
        {
            this._turnT = 1.0f;
            this._isTurning = false;
        }
        this._transform.localRotation =
            Quaternion.Euler(this._turnAngle * this._turnCurve.Evaluate(this._turnT) * Vector3.up) * this._initialRotation;
        if (!this._isTurning)
        {
            // The finished rotation becomes the new base, so later swaying and turns build on the
            // turned pose instead of snapping back.
            this._initialRotation = this._transform.localRotation;
        }
    }

    private void OnMove()
    {
        // One sway cycle lasts _moveTiltTime times the coefficient, e.g. 2 s with coefficient 1.5
        // takes 3 s.
        this._moveT += Time.deltaTime / (this._moveTiltTime * this._tiltTimeCoef);
        if (this._moveT > 1.0f)
        {
            if (this._hasStopped)
            {
                this._moveT = 1.0f;
                this._isMoving = false;
            }
            else
            {
                // Wrapping by subtracting 1 keeps the overshoot, so the loop does not stutter;
                // after StopMoving the cycle instead clamps at 1 and ends at the curve's final
                // value.
                this._moveT--;
            }
        }

        // The curve value is remapped from 0..1 to -1..1, e.g. 0.75 gives 0.5, times 5 degrees =
        // 2.5 degrees about z.
        this._transform.localRotation =
            Quaternion.Euler((this._moveTiltCurve.Evaluate(this._moveT) - 0.5f) * 2.0f * this._moveTiltAngle * Vector3.forward) * this._initialRotation;
    }

    public void StartMoving(float tiltTimeCoef = 1.0f)
    {
        this._isMoving = true;
        this._hasStopped = false;
        this._tiltTimeCoef = tiltTimeCoef;
        this._initialRotation = this._transform.localRotation;
        // The cycle starts from _tileTimeOffset instead of zero, shifting this object's sway
        // phase.
        this._moveT = this._tileTimeOffset;
    }

    public void SetActive(bool state)
    {
        this._isActive = state;
    }

    public void StopMoving()
    {
        // Swaying does not halt here; OnMove finishes the current cycle first.
        this._hasStopped = true;
    }

    public void Turn(float angle, float time)
    {
        // The turn is relative to the current rotation; the turned rotation becomes the base for
        // later swaying.
        this._initialRotation = this._transform.localRotation;
        this._turnT = 0.0f;
        this._turnTime = time;
        this._turnAngle = angle;
        this._isTurning = true;
    }
}
