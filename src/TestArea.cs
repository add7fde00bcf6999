/*
 * Area that runs the base Init and then sets _isInitialized, which is what lets AreaManager.Update
 * start calling OnUpdate.
 */
using System;
using UnityEngine;

public class TestArea : AreaManager {
    public override void Init(GameHandler gameHandler, Action<int> onStartDialog, Action<DialogLine, float, float, bool> onStartTalk, Action<int, bool> onEndTalk, Action<int, GameEventTypes, bool> onStartReact, Action<int, bool> onEndReact){
		base.Init(gameHandler, onStartDialog, onStartTalk, onEndTalk, onStartReact, onEndReact);
		_isInitialized = true;
	}

	protected override void OnUpdate(){
		base.OnUpdate();
	}
}
