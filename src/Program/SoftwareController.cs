/*
 * Base class for the component behind each program window. It holds the file the program was
 * opened with and exposes empty lifecycle hooks for subclasses to override. ConfigureSoftwareFile
 * copies the file's parent directory ID, filename and type into SoftwareSessionData.
 * SessionController.WriteSession saves that data, and ReadSession uses it to find and reopen the
 * file.
 */
using DG.Tweening;
using Files;
using Models;
using Progress;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Windows;

namespace Program
{
    public abstract class SoftwareController : SerializedMonoBehaviour
    {
        protected DEFile? SoftwareFile;
        protected WindowController WindowController;
        /// <summary>
        /// Filled only by ConfigureSoftwareFile. WriteSession skips windows whose data filename is
        /// null.
        /// </summary>
        internal DEOpenSoftwareData SoftwareSessionData;


        public abstract void ConfigureDefaultState();

        #region Software Lifecycle

        public virtual void DidSetInFocus()
        {
        }
        public virtual void DidMinimize()
        {
        }
        public virtual void DidMaximize()
        {
        }
        public virtual void DidRemoveFromFocus()
        {
        }
        public virtual void DidCallOnDisable()
        {
        }
        public virtual void DidCallOnDestroy()
        {
        }

        #endregion



        public void ConfigureSoftwareFile(DEFile file)
        {
            SoftwareFile = file;
            SoftwareSessionData = new DEOpenSoftwareData
            {
                parentDirectoryID = SoftwareFile.Value.parentDirectoryID,
                filename = SoftwareFile.Value.filename,
                type = SoftwareFile.Value.type
            };
        }

        /// <summary>
        /// Builds a DEFile from its parts and hands it to the overload above, so both paths set
        /// SoftwareSessionData the same way.
        /// </summary>
        public void ConfigureSoftwareFile(string parentDirectoryID, string filename, DEFileType fileType)
        {
            DEFile file = new DEFile
            {
                parentDirectoryID = parentDirectoryID,
                filename = filename,
                type = fileType
            };
            ConfigureSoftwareFile(file);
        }
    }
}
