/*
 * Serialized shape of a directory; DEDirectory's second constructor copies all of it except
 * fileList, whose DEFileJsonModel entries are converted separately.
 */
using System.Collections.Generic;

namespace Models
{
    public class DEDirectoryJsonModel
    {
        public string id;
        public string parentDirectoryID;
        public string title;
        public string folderLocKey;
        public string actionID;
        public FileSortType fileSortType;
        public bool showingHiddenFiles;
        public bool disableNavigation;
        public List<DEFileJsonModel> fileList;
    }
}
