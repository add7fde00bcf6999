/*
 * A usable and hittable sculpture tied to a snowball quest with four ordered hit events. While
 * that quest is in progress and unfinished, each hit sets the next hit event, and a hit after all
 * four completes the quest and breaks the sculpture. Breaking swaps in the broken model and
 * records _brokenEvent. Use sets _useEvent once and blocks further hints and use, and Init
 * restores the broken and used states from events already recorded.
 */
using UnityEngine;

public class SnowSculpture : UsableObject, IHittable
{
    [Header("Snow Sculpture")]
    [SerializeField]
    private int _id = default;

    [SerializeField]
    private GameEventTypes _useEvent = default;
    [SerializeField]
    private GameEventTypes _brokenEvent = default;

    [SerializeField]
    private GameObject _defSculpture = default;
    [SerializeField]
    private GameObject _brokenSculpture = default;

    /// <summary>
    /// Shared by all sculptures, so hits on any sculpture advance the same sequence of four events.
    /// </summary>
    private static GameEventTypes[] _questEvents = new GameEventTypes[] { GameEventTypes.QUEST_SNOWBALL_HIT_1, GameEventTypes.QUEST_SNOWBALL_HIT_2, GameEventTypes.QUEST_SNOWBALL_HIT_3, GameEventTypes.QUEST_SNOWBALL_HIT_4 };

    public static void Reset()
    {

    }

    public override void Init()
    {
        base.Init();

        if (GameEventsManager.CheckIfEventHappened(_brokenEvent))
            Break();

        if (GameEventsManager.CheckIfEventHappened(_useEvent))
        {
            _isHintBlocked = true;
            _isUseBlocked = true;
        }
    }

    private void Break()
    {
        if (GetComponent<Rigidbody>() != null)
            Destroy(GetComponent<Rigidbody>());

        _defSculpture.SetActive(false);
        _brokenSculpture.SetActive(true);
        _outline_Renderer.enabled = false;

        // When Break is called from Init, the event is already set, and this check skips recording
        // it a second time.
        if (!GameEventsManager.CheckIfEventHappened(_brokenEvent))
            GameEventsManager.SetEventHappened(_brokenEvent, true, true);
    }

    private int GetQuestHitCounter()
    {
        int count = 0;
        // Only the leading run of set events is counted. If hits 1, 2 and 4 are set but 3 is not,
        // the result is 2.
        for (int i = 0; i < _questEvents.Length; i++)
        {
            if (GameEventsManager.CheckIfEventHappened(_questEvents[i]))
                count++;
            else
                break;
        }
        return count;
    }

    public void OnHit(Rigidbody rbody, Vector3 velocity, Vector3 contactPoint, Vector3 contactNormal)
    {
        OnHit(rbody);
    }

    public void OnHit(Rigidbody rbody)
    {
        if (GameEventsManager.CheckIfEventHappened(GameEventTypes.INPROGRESS_QUEST_SNOWBALL) && !GameEventsManager.CheckIfEventHappened(GameEventTypes.QUEST_COMPLETED_SNOWBALL))
        {
            int count = GetQuestHitCounter();

            // A count of 0 to 3 sets the event at that index, so a count of 2 sets the third hit.
            // The fifth hit, with a count of 4, completes the quest and breaks the sculpture.
            if (count < _questEvents.Length)
            {
                GameEventsManager.SetEventHappened(_questEvents[count], true, true);
                GameEventsManager.SetEventHappened(GameEventTypes.HIT_BY_ITEM_SCULPTURE, true, false);
            }
            else
            {
                GameEventsManager.SetEventHappened(GameEventTypes.QUEST_COMPLETED_SNOWBALL, true, true);
                Break();
            }
        }
    }

    public override void Use(Transform joint = default)
    {
        // Unlike the base Use, this override plays no sound. The event check makes repeated uses
        // do nothing.
        if (!GameEventsManager.CheckIfEventHappened(_useEvent))
        {
            GameEventsManager.SetEventHappened(_useEvent, true);

            _isHintBlocked = true;
            _isUseBlocked = true;
            OnHinted(false);
        }
    }
}
