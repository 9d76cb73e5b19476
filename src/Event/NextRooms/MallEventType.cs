/*
 * Mall event kinds for interactions, scene loading, roomie and conversation unlocks, conversation
 * start, end and finish, camera switches and navigation.
 */
namespace Event.NextRooms
{
    public enum MallEventType
    {
        Interaction,
        SceneLoaded,
        UnlockRoomie,
        NextRoomSectionVisited,
        StartConversation,
        CameraSwitch,
        EndConversation,
        SetNavigationButtonVisibility,
        UnlockedFloorNavigation,
        HasLoggedIn,
        UnlockConversation,
        FinishConversation,
        FinishLoadingScene,
    }
}
