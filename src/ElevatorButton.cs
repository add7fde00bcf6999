/*
 * Drives one elevator button: it slides in or out along its backward axis and reports presses by
 * id. When marked dirty it stays hint- and use-blocked until cleaned. A paper cup hit, arriving
 * directly or through the separate dirt collider, only fires the cleaned callback with the id.
 * Clean then shrinks the dirt pieces and restores the blocked state last asked for through
 * SetBlocked. Init must run first, since it stores the callbacks, rest position and push direction
 * and prepares the dirt timers.
 */
using System;
using UnityEngine;

public class ElevatorButton : UsableObject, IHittable
{
    // CONSTS
    private const float _pushDist = 0.05f;
    private const float _pushTime = 0.3f;
    private const float _cleanTime = 0.6f;


    [SerializeField]
    private int _id;

    [Space(10)]
    [SerializeField]
    private bool _isDirty;
    [SerializeField]
    private Transform[] _dirt_Transforms;
    [SerializeField]
    private AnimationCurve _dirt_HideCurve;
    [SerializeField]
    private ElevatorButtonCollider _dirt_Collider;
    [SerializeField]
    private ParticleSystem _dirt_Particles_ElectricityBurst;
    [SerializeField]
    private AudioSource _dirt_AudioSource;

    /// <summary>
    /// One timer per dirt transform, created in Init only when the button starts dirty.
    /// </summary>
    private float[] _dirt_Ts;

    private Action<int> _pressed_Callback;
    private Action<int> _cleaned_Callback;

    private Vector3 _initialPos;
    private Vector3 _tBack;

    private bool _isPushing;
    private bool _isPulling;
    private bool _isCleaning;
    /// <summary>
    /// Blocked state requested through SetBlocked, kept so it can be applied once the dirt is gone.
    /// </summary>
    private bool _shouldBeBlocked;

    /// <summary>
    /// Shared progress for push and pull; SetPressed resets it to 0 before either animation starts.
    /// </summary>
    private float _t;


    private void Update()
    {
        if (_isActive)
        {
            if (_isPushing)
            {
                OnPush();
            }

            if (_isPulling)
            {
                OnPull();
            }

            if (_isCleaning)
            {
                OnClean();
            }
        }
    }

    private void OnPush()
    {
        _t += Time.deltaTime / _pushTime;

        if (_t >= 1)
        {
            _isPushing = false;
            _t = 1;
        }

        // With the 0.3 s push time, a 0.1 s frame moves _t by about 0.33, so the button travels a
        // third of the 0.05 push distance.
        _transform.localPosition = _initialPos + Mathf.Lerp(0f, _pushDist, _t) * _tBack;
    }

    private void OnPull()
    {
        _t += Time.deltaTime / _pushTime;

        if (_t >= 1)
        {
            _isPulling = false;
            _t = 1;
        }

        _transform.localPosition = _initialPos + Mathf.Lerp(_pushDist, 0f, _t) * _tBack;
    }

    private void OnClean()
    {
        // Stays true only if every dirt timer has reached 1 this frame.
        bool isFinished = true;
        for (int i = 0; i < _dirt_Ts.Length; i++)
        {
            _dirt_Ts[i] += Time.deltaTime / _cleanTime;
            if (_dirt_Ts[i] >= 1)
            {
                _dirt_Ts[i] = 1;
            }
            else
            {
                isFinished = false;
            }

            _dirt_Transforms[i].localScale = _dirt_HideCurve.Evaluate(_dirt_Ts[i]) * Vector3.one;
        }

        if (isFinished)
        {
            _isCleaning = false;
            _isDirty = false;

            // Cleaning ends by applying whatever SetBlocked last requested instead of simply
            // unblocking.
            _isHintBlocked = _shouldBeBlocked;
            _isUseBlocked = _shouldBeBlocked;
        }
    }

    private void OnExternalColliderHit(Rigidbody rbody)
    {
        OnHit(rbody);
    }


    private void OnPaperCupCollision()
    {
        _dirt_AudioSource.Play();

        // Only the sound, event and id callback happen here; the dirt stays until Clean is called,
        // so each further cup hit while dirty repeats them.
        GameEventsManager.SetEventHappened(GameEventTypes.ELEVATOR_BUTTON_CLEANED, true, true);

        _cleaned_Callback(_id);
    }


    public void Init(Action<int> onPressed, Action<int> onCleaned)
    {
        base.Init();

        _pressed_Callback = onPressed;
        _cleaned_Callback = onCleaned;

        _initialPos = _transform.localPosition;
        _tBack = -_transform.forward;

        if (_isDirty)
        {
            _dirt_Ts = new float[_dirt_Transforms.Length];

            _dirt_Collider.Init(OnExternalColliderHit);

            // A dirty button can be neither hinted nor used until it is cleaned.
            _isHintBlocked = true;
            _isUseBlocked = true;

            // If the cleaned event was already recorded, the dirt is removed at once without
            // animation.
            if (GameEventsManager.CheckIfEventHappened(GameEventTypes.ELEVATOR_BUTTON_CLEANED))
            {
                Clean(false);
            }
        }
    }

    public void SetPressed(bool state, bool isAnimated = false)
    {
        if (isAnimated)
        {
            _t = 0;

            if (state)
            {
                _isPushing = true;
            }
            else
            {
                _isPulling = true;
            }
        }
        else
        {
            if (state)
            {
                _transform.localPosition = _initialPos + _pushDist * _tBack;
            }
            else
            {
                _transform.localPosition = _initialPos;
            }
        }
    }

    public void SetBlocked(bool state)
    {
        _shouldBeBlocked = state;

        if (_isDirty)
        {
            // While dirty the request is only stored; OnClean or Clean applies it later.
            return;
        }

        _isHintBlocked = state;
        _isUseBlocked = state;
    }

    public void SetHintAndUseBlocked(bool state)
    {
        // To avoid conflicts with dirt states
        if (_isDirty)
        {
            return;
        }

        _isHintBlocked = state;
        _isUseBlocked = state;
    }

    public override void Use(Transform joint)
    {
        if (_isActive && !_isUseBlocked)
        {
            base.Use(joint);

            OnHinted(false);

            _pressed_Callback(_id);
        }
    }

    public void Clean(bool withAnimation)
    {
        _dirt_Collider.SetActive(false);

        if (withAnimation)
        {
            // To start in different times
            for (int i = 0; i < _dirt_Ts.Length; i++)
            {
                // Timers start between -0.2 and 0, so a piece starting at -0.2 waits 0.12 s at the
                // 0.6 s clean time before it begins to shrink.
                _dirt_Ts[i] = UnityEngine.Random.Range(-_cleanTime / 3, 0);
            }

            _dirt_Particles_ElectricityBurst.Play();

            _isCleaning = true;
        }
        else
        {
            for (int i = 0; i < _dirt_Ts.Length; i++)
            {
                _dirt_Transforms[i].localScale = Vector3.zero;

                _isDirty = false;

                _isHintBlocked = _shouldBeBlocked;
                _isUseBlocked = _shouldBeBlocked;
            }
        }
    }

    public void OnHit(Rigidbody rbody, Vector3 velocity, Vector3 contactPoint, Vector3 contactNormal)
    {
        OnHit(rbody);
    }

    public void OnHit(Rigidbody rbody)
    {
        // Only rigidbodies tagged PaperCup count, and only while the button is dirty.
        if (_isDirty && rbody.CompareTag("PaperCup"))
        {
            OnPaperCupCollision();
        }
    }
}
