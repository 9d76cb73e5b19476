namespace StringConstants
{
    /// <summary> Unity tags the scripts compare against. </summary>
    public static class Tags
    {
        /// <summary>
        /// Must match a tag defined in the Unity Tag Manager exactly.
        /// </summary>
        public const string ListMenuRow = "ListMenuRow";
    }
}
