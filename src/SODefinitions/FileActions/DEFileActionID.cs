/*
 * Identifies actions that files trigger, numbered 0 to 7 in the order listed.
 */
namespace SODefinitions.FileActions
{
    public enum DEFileActionID
    {
        FleetingFaceUpdate,
        PaxFleetingFaceUpdate,
        PaxFleetingFaceGone,
        P1BlockedEntrance,
        SetReadDEReadMe,
        PrologueOpenWarning,
        P9HanoiFourthQuestion,
        TempleEndLookingBack,
    }
}
