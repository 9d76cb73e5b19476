/*
 * Scene categories with explicit values 0–9; Global is zero, the default for unset fields.
 */
namespace OS
{
    public enum DESceneType
    {
        Global = 0,
        TitleScreen = 1,
        Cutscene = 2,
        Login = 3,
        Desktop = 4,
        Screensaver = 5,
        GameSettings = 6,
        AdminTower = 7,
        NextRooms = 8,
        LanguagePicker = 9,
    }
}
