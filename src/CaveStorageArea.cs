/*
 * A cave storage area that only forwards player entry to the base AreaManager.
 */
using UnityEngine;

public class CaveStorageArea : AreaManager
{
	#region Units -------------------------------------------------------
	#region Unity
	#endregion

	#region public
	#region override
	public override void OnPlayerEnter()
	{
		base.OnPlayerEnter();
	}
	#endregion
	#endregion
	#endregion
}
