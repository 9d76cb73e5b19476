/*
 * Holds comparers that order DEFile lists, and FileRenderer, which fills a layout with pooled
 * icons for one directory. Both public populate methods pass to PopulateWithIcons. That method
 * notifies the input controller, returns every existing icon in the layout to SelectableIconPool,
 * then takes one icon per visible file from the matching pool, parents it to the layout and
 * initializes it. Visibility depends on the render type: explorers hide hidden files unless the
 * directory shows them, while dialogs never show hidden files and list only unlocked or open
 * folders plus files of the requested type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DEInput;
using Files;
using Models;
using UnityEngine;

namespace Program.FileExplorer
{
    /// <summary>
    /// Compares by character code and is case-sensitive, so "Zeta" sorts before "alpha" because 'Z'
    /// (90) is less than 'a' (97).
    /// </summary>
    internal class FileNameComparer : IComparer<DEFile>
    {
        public int Compare(DEFile x, DEFile y)
        {
            return string.CompareOrdinal(x.filename, y.filename);
        }
    }

    /// <summary>
    /// Orders by the DEFileType enum's underlying values.
    /// </summary>
    internal class FileTypeComparer : IComparer<DEFile>
    {
        public int Compare(DEFile x, DEFile y)
        {
            return x.type.CompareTo(y.type);
        }
    }

    /// <summary>
    /// The arguments are swapped so larger files come first: Compare(512 bytes, 2048 bytes)
    /// evaluates 2048.CompareTo(512), which is positive, so the 512-byte file sorts after.
    /// </summary>
    internal class FileSizeComparer : IComparer<DEFile>
    {
        public int Compare(DEFile x, DEFile y)
        {
            return y.fileSizeInBytes.CompareTo(x.fileSizeInBytes);
        }
    }

    internal class FileDateComparer : IComparer<DEFile>
    {
        private const string DefaultDateFormat = "MM/dd/yyyy";
        private const string ChronologDateFormat = "dd-MM-yyyy";
        /// <summary>
        /// Accepts month-first dates with slashes or day-first dates with dashes, trying the
        /// formats in that order.
        /// </summary>
        private static readonly string[] SupportedDateFormats = { DefaultDateFormat, ChronologDateFormat };

        public int Compare(DEFile x, DEFile y)
        {
            var xTimeOnly = ParseDate(x.createdDate);
            var yTimeOnly = ParseDate(y.createdDate);

            return DateTime.Compare(xTimeOnly, yTimeOnly);
        }

        private static DateTime ParseDate(string date)
        {
            // Throws if createdDate is null or matches neither format, so one malformed date
            // aborts the whole sort.
            return DateTime.ParseExact(date, SupportedDateFormats, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None);
        }
    }

    internal class DefaultSortComparer : IComparer<DEFile>
    {
        /// <summary>
        /// Every pair compares equal, so whether the original order survives depends on the
        /// stability of the sort that uses this comparer.
        /// </summary>
        public int Compare(DEFile x, DEFile y)
        {
            // Files are by default unsorted.
            return 0;
        }
    }

    public class FileRenderer : MonoBehaviour
    {
        [SerializeField] private GameObject explorerIconPrefab;
        [SerializeField] private GameObject dialogIconPrefab;

        private InputController inputController;

        private void Awake()
        {
            // PopulateWithIcons depends on this cached singleton.
            inputController = InputController.Instance;
        }

        public List<SelectableFile> PopulateExplorerWithIcons(DEDirectory directory, GameObject iconLayout,
            IFileContainer fileContainer)
        {
            // The file type filter applies only to dialogs, so the explorer passes unknown.
            return PopulateWithIcons(directory, FileRenderType.ExplorerFile, iconLayout, DEFileType.unknown, fileContainer);
        }

        public List<SelectableFile> PopulateDialogWithIcons(DEDirectory directory, GameObject iconLayout,
            DEFileType fileType, IFileContainer fileContainer)
        {
            return PopulateWithIcons(directory, FileRenderType.DialogFile, iconLayout, fileType, fileContainer);
        }

        private List<SelectableFile> PopulateWithIcons(DEDirectory directory, FileRenderType fileRenderType,
            GameObject iconLayout, DEFileType fileType, IFileContainer fileContainer)
        {
            inputController.DidReloadFileRendering();

            // The old icons go back first, so this same pass can reuse them.
            ReturnAllIconsToPool(iconLayout);
            // The LINQ chain is deferred; ToList forces every icon to be taken and initialized
            // exactly once, here.
            var selectableFiles = directory.fileList
                .Where(file => DetermineFileVisibility(fileRenderType, directory, file, fileType))
                .Select(file =>
                {
                    GameObject obj = fileRenderType switch
                    {
                        FileRenderType.ExplorerFile => SelectableIconPool.Instance.GetSelectableIconFromPool(),
                        FileRenderType.DialogFile => SelectableIconPool.Instance.GetDialogIconFromPool(),
                        _ => throw new ArgumentOutOfRangeException(nameof(fileRenderType), fileRenderType, null)
                    };
                    obj.transform.SetParent(iconLayout.transform);
                    obj.SetActive(true);
                    var selectableFile = obj.GetComponentInChildren<SelectableFile>();
                    // The container is set before initialization, so the icon can report selection
                    // and opening back to its owner.
                    selectableFile.SetFileContainer(fileContainer);
                    selectableFile.InitializeIcon(file, fileRenderType);
                    selectableFile.SetIconTitle(file);

                    // Update the icon's state if not DefaultState
                    if (file.iconState is DEIconState.Glitched or DEIconState.Corrupted)
                    {
                        selectableFile.SetSelectableFileState(DESelectableFileState.Glitching);
                    }

                    return selectableFile;
                })
                .ToList();
            return selectableFiles;
        }

        private static void ReturnAllIconsToPool(GameObject iconLayout)
        {
            // Children are gathered first and returned afterwards, because returning reparents
            // them and would change the transform being enumerated.
            List<Transform> childrenToRemove = new();
            foreach (Transform child in iconLayout.transform)
            {
                if (child.GetComponentInChildren<SelectableFile>())
                {
                    childrenToRemove.Add(child);
                }
            }

            foreach (var child in childrenToRemove)
            {
                var selectableFile = child.GetComponentInChildren<SelectableFile>();
                selectableFile.ResetIconMaterial();
                selectableFile.DeselectFile();
                // Each icon goes back to the queue that matches its own render type, not the type
                // being rendered now.
                switch (selectableFile.renderType)
                {
                    case FileRenderType.ExplorerFile:
                        SelectableIconPool.Instance.ReturnSelectableIconToPool(child.gameObject);
                        break;
                    case FileRenderType.DialogFile:
                        SelectableIconPool.Instance.ReturnDialogIconToPool(child.gameObject);
                        break;
                }
            }
        }
        
        private static bool DetermineFileVisibility(
            FileRenderType type, DEDirectory directory, DEFile file, DEFileType fileType)
        {
            switch (type)
            {
                case FileRenderType.ExplorerFile:
                    // In the explorer, a hidden file appears only when its directory is showing
                    // hidden files.
                    return directory.showingHiddenFiles || file.isHidden == false;
                case FileRenderType.DialogFile:
                    if (file.isHidden)
                    {
                        return false;
                    }
                    
                    bool isUnlocked;
                    if (file.type == DEFileType.folder)
                    {
                        // Assumes folder data is a DEFolder; any other data throws
                        // InvalidCastException.
                        var folder = (DEFolder)file.data;
                        // Locked folders are left out of dialogs; Unlocked and Open folders are
                        // listed.
                        isUnlocked = folder.state == FolderState.Unlocked || folder.state == FolderState.Open;
                    }
                    else
                    {
                        isUnlocked = file.type == fileType;
                    }

                    return isUnlocked;
            }

            return directory.showingHiddenFiles || file.isHidden == false;
        }
    }
}
