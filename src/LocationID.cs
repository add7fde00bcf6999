/// <summary>
/// Area ids (AreaManager.Areas values) compared with DataManager.LastVisitedAreaId.
/// </summary>
public static class LocationID
{
    public const int WOMENS_HOUSE = (int)AreaManager.Areas.STORE;
    public const int VENTS_TINY_PLACE = (int)AreaManager.Areas.GARDEN_WARES;
}
