namespace Program.Tower.Navigation
{
    /// <summary>
    /// Direction order is important for North-710 and -710-f1 series rooms.
    /// </summary>
    public enum DETowerDirection
    {
        /// <summary>
        /// Each direction is 90 above the previous one, clockwise from North; for example, West is
        /// 270.
        /// </summary>
        North = 0,
        East = 90,
        South = 180,
        West = 270
    }
}
