/// <summary>
/// Music selections for menus, areas, scenes and a phone wait, each with an explicit integer value.
/// </summary>
public enum MUSIC
{
    MAIN_MENU = 0,
    STORE_AREA = 1,
    CAVE_AREA = 2,
    PARK_AREA = 3,
    FINAL_SCENE = 4,
	A_GARDEN_AREA = 5,
	A_STAIRS_AREA = 6,
	A_INTRO = 7,
	PHONE_TONE_WAIT = 8,
	A_VENTS_AREA = 9,
	ROOF_AREA = 10
}
