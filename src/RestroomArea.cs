/*
 * Area with no behaviour of its own beyond AreaManager.
 */
using UnityEngine;

public class RestroomArea : AreaManager
{
    #region Constructor
    #endregion



    #region Public Methods
    #endregion
}
