using System;

namespace Program.Tower.Navigation
{
    /// <summary>
    /// This model is based off of the design in the original repo. Did some renaming of properties and added
    /// special cases for tower main menu and outside door as their names were too generic and could easily clash with
    /// other room names.
    /// </summary>
    [Serializable]
    public struct DETowerScene
    {
        /// <summary>
        /// Unity stores sectionId as the enum's integer, so renumbering DETowerSection changes
        /// saved entries.
        /// </summary>
        public DETowerSection sectionId;
        public string sceneName;
    }
}
