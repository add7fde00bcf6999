/*
 * Designer-made asset describing one game event: its type, optional dependency types with the
 * states each must have, a dialog-reaction flag, an event to trigger and an item prefab.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GameEventObject", menuName = "Game Event", order = 52)]
public class GameEventObject : ScriptableObject
{
    public GameEventTypes GameEventType;

    [Header("Dependent Events")]
    public GameEventTypes[] DependentGameEventTypes;
    public bool[] DependentGameEventStates;

    [Space(10)]
    public bool IsDialogReaction;

    [Space(10)]
    public GameEventTypes TriggerGameEvent;
    public bool TriggerGameEventState;

    [Space(10)]
    public GameObject GivenItemPrefab;
    public bool WillRemoveAlreadyExistingObject;
}
