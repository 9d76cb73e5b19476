/*
 * Serializable settings object describing how a window is opened: its software type, offset,
 * spawning mode, file path, taskbar tab type, blocking flag, custom size, dependant software,
 * close callback and instance flags. The constructor sets every property except IsStayOnTopWindow,
 * which stays false unless a caller assigns it afterwards. All setters are public, so any property
 * can still be changed after construction.
 */
using System;
using UnityEngine;

namespace Windows
{
    [System.Serializable]
    public class WindowRecipe
    {   
        public Program.DESoftwareType SoftwareType { get; set; }
        public Vector2 Offset { get; set; }
        public WindowSpawningType SpawningType { get; set; }
        
        // Load File Only
        public string Filepath { get; set; }
        public TaskbarTabType TaskbarTabType { get; set; }
        public bool IsBlocking { get; set; }
        
        public Vector2 CustomSize { get; set; }
        public Program.DESoftwareType DependantSoftware { get; set; }
        public Action CloseWindowCallback { get; set; }
        /// <summary>
        /// Not a constructor parameter, so it can only be set through this property.
        /// </summary>
        public bool IsStayOnTopWindow { get; set; }
        public bool IgnoreExistingInstances { get; set; }

        /// <summary>
        /// Defaults: empty filepath, OSDriven spawning, zero offset and custom size, User tab, not
        /// blocking, Unknown dependant software, no close callback and existing instances not
        /// ignored.
        /// </summary>
        public WindowRecipe(Program.DESoftwareType softwareType, string filepath = "", WindowSpawningType spawningType = WindowSpawningType.OSDriven,
            Vector2 offset = default, Vector2 customSize = default, 
            TaskbarTabType taskbarTabType = TaskbarTabType.User, bool isBlocking = false, 
            Program.DESoftwareType dependantSoftware = Program.DESoftwareType.Unknown, Action closeWindowCallback = null, bool ignoreExistingInstances = false)
        {
            SoftwareType = softwareType;
            Offset = offset;
            CustomSize = customSize;
            SpawningType = spawningType;
            Filepath = filepath;
            TaskbarTabType = taskbarTabType;
            IsBlocking = isBlocking;
            DependantSoftware = dependantSoftware;
            CloseWindowCallback = closeWindowCallback;
            IgnoreExistingInstances = ignoreExistingInstances;
        }
    }
}
