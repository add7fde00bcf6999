/*
 * Gives the crow character a bobbing walk with cycling poses, chooses which dialog to start when
 * talked to, and adds a crow sound to talking and reacting. SetDialog tries three branches in
 * order: handing over a postcard, completing the current quest, or general talk. Completing a
 * quest changes the shared GameEventsManager quest state, saves it through DataManager, and sets
 * DialogManager's QuestToGiveId or PostcardToGiveId to decide what is handed over next.
 */
using UnityEngine;

public class Crow : Character
{
    [SerializeField]
    private AnimationCurve _moveAnimCurve;
    [Header("Crow Move")]
    [SerializeField]
    private float _moveAnimHeight = 0.1f;
    [SerializeField]
    private float _moveAnimTime = 1.0f;

    protected override void OnMove()
    {
        // Each step lasts _moveAnimTime seconds; _moveT is its 0..1 progress.
        this._moveT += Time.deltaTime / this._moveAnimTime;
        if (this._moveT > 1.0f)
        {
            if (this._curAction == Action.MOVING || this._curAction == Action.PATHWALKING)
            {
                // While still walking, advance to the next moving pose, wrapping with modulo, e.g.
                // with 3 poses id 2 goes back to 0.
                this._curMovingPoseId = (this._curMovingPoseId + 1) % this._movingPoseIds.Length;
                this.SetPose(this._movingPoseIds[this._curMovingPoseId]);
                this._moveT--;
            }
            else
            {
                // Once no longer moving or path walking, the walk ends at the start of the curve.
                this._moveT = 0.0f;
                this._isMoving = false;
            }
            // The step sound plays on every completed cycle, including the final one.
            if (this._step_Audio != null)
            {
                this._step_Audio.Play();
            }
        }
        // The body joint is lifted by curve value times height, e.g. 0.5 times 0.1 gives 0.05
        // units up.
        this._bodyJointT.localPosition = this._moveAnimCurve.Evaluate(this._moveT) * this._moveAnimHeight * Vector3.up;
    }

    protected override bool CheckQuestStatus()
    {
        // A quest is ready to hand in when its current event has happened but is not yet
        // completed; this indexes without a range check, so SetDialog checks the index first.
        return GameEventsManager.QuestGameEvents[this._id][GameEventsManager.CurrentQuestIds[this._id]].HasHappened && 
            !GameEventsManager.QuestGameEvents[this._id][GameEventsManager.CurrentQuestIds[this._id]].IsCompleted;
    }

    public override void SetDialog()
    {
        if (DialogManager.PostcardToGiveId == this.Id)
        {
            Debug.Log("TELL: GIVE_POSTCARD");
            DialogManager.SetDialog(this._id, !DataManager.CheckIfPostcardReceived_Current(this._id), (int)DialogTypes.GIVE_POSTCARD);
            DialogManager.IsGivingPostcard = true;
            if (this._givePostcardEventType != GameEventTypes.NONE)
            {
                GameEventsManager.SetEventHappened(this._givePostcardEventType, this._givePostcardEventState);
            }
        }
        else if (GameEventsManager.QuestGameEvents[this._id].Length > 0 && 
            GameEventsManager.CurrentQuestIds[this._id] < GameEventsManager.QuestGameEvents[this._id].Length && 
            !DataManager.CheckIfPostcardReceived_Current(this._id) && this.CheckQuestStatus())
        {
            int happenedQuestEventId;
            // Consecutive quests are taken in order; otherwise GetHappenedQuestEventId picks the
            // event.
            if (this.IsQuestConsecutive)
            {
                happenedQuestEventId = GameEventsManager.CurrentQuestIds[this._id];
            }
            else
            {
                happenedQuestEventId = this.GetHappenedQuestEventId();
            }
            int dialogTypeId = DialogManager.SetDialog(this._id, !DataManager.CheckIfPostcardReceived_Current(this._id), (int)GameEventsManager.QuestGameEvents[this._id][happenedQuestEventId].QuestObject.QuestCompletedType);
            Debug.Log("TELL: QUEST_COMPLETED, GEID: " + (DialogTypes)dialogTypeId);
            // SetDialog returns the dialog type actually set; the quest is completed only when
            // that matches the quest's completed type.
            if (dialogTypeId == (int)GameEventsManager.QuestGameEvents[this._id][happenedQuestEventId].QuestObject.QuestCompletedType)
            {
                GameEventsManager.QuestGameEvents[this._id][happenedQuestEventId].IsCompleted = true;
                // The completed flag is saved before results and follow-up events are applied.
                DataManager.SetQuestGameEvent(this._id, 
                    happenedQuestEventId,
                    GameEventsManager.QuestGameEvents[this._id][happenedQuestEventId].IsActivated,
                    GameEventsManager.QuestGameEvents[this._id][happenedQuestEventId].IsCompleted);
                GameEventsManager.QuestGameEvents[this._id][happenedQuestEventId].SetResults();
                if (GameEventsManager.QuestGameEvents[this._id][happenedQuestEventId].QuestObject.QuestCompletedGameEvent != GameEventTypes.NONE)
                {
                    GameEventsManager.SetEventHappened(GameEventsManager.QuestGameEvents[this._id][happenedQuestEventId].QuestObject.QuestCompletedGameEvent, 
                        GameEventsManager.QuestGameEvents[this._id][happenedQuestEventId].QuestObject.QuestCompletedGameEventState);
                }
                if (this.IsQuestConsecutive)
                {
                    GameEventsManager.CurrentQuestIds[this._id]++;
                    DataManager.SetCurrentQuestId(this._id, GameEventsManager.CurrentQuestIds[this._id]);
                    // E.g. with 3 quests, completing index 2 makes the index 3, equal to the
                    // length, so the postcard is offered instead of another quest.
                    if (GameEventsManager.CurrentQuestIds[this._id] < GameEventsManager.QuestGameEvents[this._id].Length)
                    {
                        DialogManager.QuestToGiveId = this.Id;
                    }
                    else
                    {
                        DialogManager.PostcardToGiveId = this.Id;
                    }
                }
                else
                {
                    // Without a fixed order, the postcard is offered only once every quest is
                    // completed.
                    if (this.CheckAllCompletedQuests())
                    {
                        DialogManager.PostcardToGiveId = this.Id;
                    }
                }
            }
        }
        else
        {
            Debug.Log("TELL: GREETINGS/SMALL_TALK/REACTION");
            // -1 is passed as the dialog type for general talk.
            DialogManager.SetDialog(this._id, !DataManager.CheckIfPostcardReceived_Current(this._id), -1);
        }
    }

    public override void StartTalk(int lookAtId, int poseId, int emoId)
    {
        base.StartTalk(lookAtId, poseId, emoId);
        // Each talk plays the crow sound with a second argument drawn at random from 0.75 to 1.1.
        AudioManager.instance.PlaySFX(SFX.CROW, Random.Range(0.75f, 1.1f));
    }

    public override void StartTalk(int lookAtId, int poseId, int emoId, Vector3 lookAtPos)
    {
        base.StartTalk(lookAtId, poseId, emoId, lookAtPos);
        AudioManager.instance.PlaySFX(SFX.CROW, Random.Range(0.75f, 1.1f));
    }

    public override void StartReact(int lookAtId, int poseId, int emoId, Vector3 lookAtPos)
    {
        base.StartReact(lookAtId, poseId, emoId, lookAtPos);
        AudioManager.instance.PlaySFX(SFX.CROW, Random.Range(0.75f, 1.1f));
    }
}
