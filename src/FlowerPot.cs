/*
 * A pot shows a dry model until a rigidbody tagged "PaperCup" hits it, then grows a flower in its
 * place. Both OnHit overloads reach OnPaperCupCollision, which stores a flattened direction toward
 * the player and starts Bloom if the pot has not bloomed yet. Update runs two timed animations:
 * the one-second bloom scaling and, for quest pots, a counter sprite that drifts and fades in over
 * two seconds. A quest pot records its own event in GameEventsManager and flags the bloom quest
 * complete once all six flower events are set. Start reparents the pot, registers area listeners
 * and restores an earlier bloom without animating it.
 */
using UnityEngine;

public class FlowerPot : MonoBehaviour, IHittable
{
    private const float _bloomTime = 1f;
    private const float _countTime = 2f;
    private const int _questBloomedCount = 6;
    private const float _counter_Z = 0.3f;

    [SerializeField]
    private Transform _flowerT = default;
    [SerializeField]
    private Transform _dryT = default;
    [SerializeField]
    private SpriteRenderer _counterRenderer = default;
    [SerializeField]
    private AnimationCurve _bloomCurve = default;
    [SerializeField]
    private AnimationCurve _countPosCurve = default;
    [SerializeField]
    private AnimationCurve _countColorCurve = default;

    [SerializeField]
    private bool _isQuestObject = false;

    [SerializeField]
    private GameEventTypes _bloomEventType = default;

    private static int _curBloomedCount = 0;
    /// <summary>
    /// Shared by every pot. Both the counter sprite and the quest check read these six events, so a
    /// quest pot's _bloomEventType must be one of them to be counted.
    /// </summary>
    private static GameEventTypes[] _bloomEventTypes = new GameEventTypes[] { GameEventTypes.QUEST_BLOOM_GROW_FLOWER_1, GameEventTypes.QUEST_BLOOM_GROW_FLOWER_2, GameEventTypes.QUEST_BLOOM_GROW_FLOWER_3, GameEventTypes.QUEST_BLOOM_GROW_FLOWER_4, GameEventTypes.QUEST_BLOOM_GROW_FLOWER_5, GameEventTypes.QUEST_BLOOM_GROW_FLOWER_6 };

    /// <summary>
    /// Area id is taken from the position at Init. The activate and deactivate listeners show or
    /// hide the pot only when their area matches this id.
    /// </summary>
    private int _areaId;

    private Transform _transform;
    private GameObject _gameObject;
    private Transform _counterT;

    private bool _isBloomed = false;
    private bool _isBlooming = false;
    private bool _isCounting = false;
    private float _bloomT;
    private float _countT;

    private Vector3 _counterInitialPos;
    private Vector3 _impactDir;

    private void OnDestroy()
    {
        ObjectManager.RemoveObjectListener(OnActivate, OnDeactivate);
    }

    private void Awake()
    {
        _transform = transform;
        _gameObject = gameObject;
        _counterT = _counterRenderer.transform;
        // The counter's start point is stored in world space once, and Count moves the counter
        // back to it at the start of each count animation.
        _counterInitialPos = _counterT.position;
    }

    private void Start()
    {
        Init();
    }

    private void Update()
    {
        if (_isBlooming)
            OnBloom();
        if (_isCounting)
            OnCount();
    }

    private void Init()
    {
        _transform.parent = ObjectManager.ItemContainer;

        _areaId = ObjectManager.GetAreaId(_transform.position);

        ObjectManager.AddObjectListener(OnActivate, OnDeactivate);

        // An event recorded earlier snaps the pot to its bloomed look without animating, without
        // the counter and without setting quest events again.
        if (GameEventsManager.CheckIfEventHappened(_bloomEventType))
            SetBloom(true);
    }

    private void OnActivate(int areaId)
    {
        if (_areaId == areaId)
            _gameObject.SetActive(true);
    }

    private void OnDeactivate(int areaId)
    {
        if (_areaId == areaId)
            _gameObject.SetActive(false);
    }

    private void OnBloom()
    {
        // Progress is normalized to 0..1. With _bloomTime 1, half a second gives 0.5. Clamping at
        // 1 makes the last frame land exactly on the curve's end value.
        _bloomT += Time.deltaTime / _bloomTime;
        if (_bloomT >= 1f)
        {
            _bloomT = 1f;
            _isBlooming = false;
        }

        // The flower and the dry model use the same curve value in opposite directions.
        // LerpUnclamped lets curve values above 1 overshoot, so a curve value of 1.2 gives the
        // flower a scale of 1.2.
        _flowerT.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, _bloomCurve.Evaluate(_bloomT));
        _dryT.localScale = Vector3.LerpUnclamped(Vector3.one, Vector3.zero, _bloomCurve.Evaluate(_bloomT));
    }

    private void OnCount()
    {
        _countT += Time.deltaTime / _countTime;
        if (_countT >= 1f)
        {
            _countT = 1f;
            _isCounting = false;
        }

        // The counter drifts along _impactDir by up to _counter_Z. A position-curve value of 0.5
        // moves it 0.15 units, while the color curve fades it from clear to white.
        _counterT.position = _counterInitialPos + _impactDir * Mathf.Lerp(0f, _counter_Z, _countPosCurve.Evaluate(_countT));
        _counterRenderer.color = Color.Lerp(Color.clear, Color.white, _countColorCurve.Evaluate(_countT)); ;
    }

    private void SetBloom(bool state)
    {
        _isBloomed = state;

        // The bloom curve is evaluated at its end point, 1 or 0, so the scales match the last
        // frame of the animation in OnBloom.
        _flowerT.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, _bloomCurve.Evaluate(_isBloomed ? 1f : 0f));
        _dryT.localScale = Vector3.LerpUnclamped(Vector3.one, Vector3.zero, _bloomCurve.Evaluate(_isBloomed ? 1f : 0f));
    }

    private void Bloom()
    {
        // _isBloomed is set first so that later hits skip Bloom in OnPaperCupCollision.
        _isBloomed = true;
        _isBlooming = true;

        if (_isQuestObject)
        {
            GameEventsManager.SetEventHappened(_bloomEventType, true);

            GameEventsManager.SetEventHappened(GameEventTypes.QUEST_BLOOM_GROW_FLOWER, true, false);

            // Count runs after this pot's event is recorded, so GetBloomedCount includes it. The
            // third pot to bloom gets a count of 3 and uses CounterSprites[2].
            Count();

            if (CheckBloomQuestConditions())
                GameEventsManager.SetEventHappened(GameEventTypes.QUEST_COMPLETED_BLOOM, true);
        }
    }

    private bool CheckBloomQuestConditions()
    {
        for (int i = 0; i < _bloomEventTypes.Length; i++)
            if (!GameEventsManager.CheckIfEventHappened(_bloomEventTypes[i]))
                return false;
        return true;
    }

    private void Count()
    {
        _isCounting = true;
        _countT = 0f;
        _counterT.position = _counterInitialPos;
        // The counter and the flower both turn to face the stored horizontal direction toward the
        // player.
        _counterT.forward = _impactDir;
        _flowerT.forward = _impactDir;

        _counterRenderer.sprite = ParticleManager.instance.CounterSprites[GetBloomedCount() - 1];
        _counterRenderer.enabled = true;
    }

    private int GetBloomedCount()
    {
        int count = 0;
        for (int i = 0; i < _bloomEventTypes.Length; i++)
        {
            if (GameEventsManager.CheckIfEventHappened(_bloomEventTypes[i]))
                count++;
        }
        return count;
    }

    private void OnPaperCupCollision()
    {
        // The vector is normalized before it is projected, so it is shorter than 1 when the player
        // is above or below the pot. That length also scales how far the counter drifts.
        _impactDir = Vector3.ProjectOnPlane((GameHandler.instance.Player.GetPosition() - _transform.position).normalized, Vector3.up);
        if (!_isBloomed)
            Bloom();
    }

    /// <summary>
    /// Velocity and contact data are not used here. Only the tag check in the single-argument
    /// overload decides what happens.
    /// </summary>
    public void OnHit(Rigidbody rbody, Vector3 velocity, Vector3 contactPoint, Vector3 contactNormal)
    {
        OnHit(rbody);
    }

    public void OnHit(Rigidbody rbody)
    {
        if (rbody.CompareTag("PaperCup"))
            OnPaperCupCollision();
    }
}
