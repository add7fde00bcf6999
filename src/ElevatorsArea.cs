/*
 * Area with no behaviour of its own beyond AreaManager.
 */
using UnityEngine;

public class ElevatorsArea : AreaManager
{
    #region Constructor
    #endregion



    #region Public Methods
    #endregion
}
