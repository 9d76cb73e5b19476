namespace Program.Tower.Navigation
{
    /// <summary>
    /// We could only use the enum as name of animations, therefore the descriptive ENUM name is saved as the anim name
    /// from animation triggers
    /// </summary>
    public enum DETowerTurnType
    {
        /// <summary>
        /// Turn90 and Turn180 are 0 and 1, not angle values.
        /// </summary>
        Turn90 = 0,
        Turn180 = 1
    }
}
