/*
 * Placement rules for a spawned window; the taskbar's clock spawns its time settings with
 * BottomRight.
 */
namespace Windows
{
    public enum WindowSpawningType
    {
        Default,
        TopLeft,
        Centered,
        TopRight,
        BottomRight,
        BottomLeft,
        OSDriven,
        Maximized,
        Standard,
        NewApp,
        AppAlreadyOpen,
        Buffer,
        StartMenuOrigin,
        _0_Id_Build_By_ID_In_Popup_Manager,
        NextRooms,
        HasOriginWindow,
    }
}
