/*
 * Records the open software windows of a session, each with its window placement, flags and the
 * file it shows, and builds that file's path from parent directory, filename and type extension.
 */
using System.Collections.Generic;
using Files;
using Models;
using Program;

namespace Progress {
    public class DESession {
        public List<DEOpenSoftware> openSoftware;
    }

    public struct DEOpenSoftware {
        public DEOpenSoftwareData data;
        public float Xposition;
        public float Yposition;
        public float width;
        public float height;
        public string windowSpawningType;
        public int sortingLayer;
        public DESoftwareType softwareType;
        public DESoftwareType dependsOn;
        public bool isClosable;
        public bool isMinimizable;
        public string webSurferWebsite;
        public bool WindowTitleGlitched;

        /// <summary>
        /// Joins parent directory and filename with a slash and appends the type's extension, e.g.
        /// parent desktop and filename notes give desktop/notes followed by the extension.
        /// </summary>
        public string GetFilePath() {
            return
                $"{data.parentDirectoryID}/{data.filename}{DEFileTypeExtensions.GetExtension(data.type)}";
        }
    }

    public struct DEOpenSoftwareData {
        public string parentDirectoryID;
        public string filename;
        public DEFileType type;

        public string GetFilePath() {
            return
                $"{parentDirectoryID}/{filename}{DEFileTypeExtensions.GetExtension(type)}";
        }
    }
}
