namespace Utils
{
    /// <summary> Build configuration checks: a release build (not dev/QA, not a debug build). </summary>
    public static class DEBuildConfig
    {
        /// <summary>
        /// Both checks are fixed to false, so every caller takes the release path.
        /// </summary>
        public static bool IsBuildDevOrQa() => false;
        public static bool IsDebugBuild() => false;
    }
}
