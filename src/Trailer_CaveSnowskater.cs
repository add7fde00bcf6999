/*
 * Extends TrailerManager's setup by initializing _snowskating with an empty cheer callback, then
 * advances it on each update, but only while the base class reports the camera as moving.
 */
using UnityEngine;

public class Trailer_CaveSnowskater : TrailerManager
{
    [Header("Cave Snowskater")]
    [SerializeField]
    private Snowskating _snowskating;

    [SerializeField]
    private CatCave _catCave;

    protected override void Initialize()
    {
        base.Initialize();

        _snowskating.Init(OnSnowskating_Cheer);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (_isCameraMoving)
        {
            _snowskating.OnUpdate();
        }
    }

    private void OnSnowskating_Cheer()
    {

    }
}
