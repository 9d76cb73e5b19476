/*
 * Cinemachine camera kinds; Virtual is zero and therefore the default.
 */
namespace Program.NextRooms.CameraZones
{
    public enum CinemachineCameraType
    {
        Virtual = 0,
        FreeLook = 1,
    }
}
