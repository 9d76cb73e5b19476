/*
 * A plain data holder for one file entry: public fields only, no methods and no initializers, so
 * every field starts at its type's default until something sets it.
 */
using System.Collections.Generic;
using Windows;

namespace Models
{
    public class DEFileJsonModel
    {
        /// <summary>
        /// Typed as object, so whatever sits here has to be cast or converted by the code that
        /// reads it.
        /// </summary>
        public object data;
        public string filename;
        public string fileNameLocKey;
        public string[] fileNameLocKeyReplacements;
        public string parentDirectoryID;
        public bool isHidden;
        public DEFileType type;
        public bool playerCreated;
        public string author;
        public string createdDate;
        public string actionID;
        public string renderFlag;
        public string requiredFileId;
        public DEIconState iconState;
        public float overrideFileSize;
        public float overrideFileCompressionSize;
        public string overrideFileSizeIdentifier;
        public DECrossTypeDataJsonModel baseCrossTypeData;
        public List<DECrossTypeDataJsonModel> crossTypeData;
        public float fileSizeInBytes;
        public bool isStayOnTopWindow;
        public bool wasRecentlyAdded;
        public WindowSpawningType overrideSpawningType;
        public bool stopDuplicateAction;
        public bool playerCreatedAndSaved;
    }
}
