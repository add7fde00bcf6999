/*
 * Quest data on top of GameEventObject: initial activation, dialog types for before, during, after
 * and on completion, linked events with their states, an item prefab and a postcard flag.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "QuestGameEvent", menuName = "Quest Game Event", order = 53)]
public class QuestGameEventObject : GameEventObject
{
    [Space(10)]
    public bool IsQuestActivated;

    [Space(10)]
    public DialogTypes QuestType;

    [Space(5)]
    public GameEventTypes QuestGameEvent;
    public bool QuestGameEventState;

    public GameObject QuestItemPrefab;

    [Space(10)]
    public DialogTypes PreQuestType;
    public DialogTypes PostQuestType;

    [Space(10)]
    public DialogTypes QuestCompletedType;
    [Space(5)]

    public GameEventTypes QuestCompletedGameEvent;
    public bool QuestCompletedGameEventState;


    [Space(10)]
    public bool QuestHasPostcard = true;
}
