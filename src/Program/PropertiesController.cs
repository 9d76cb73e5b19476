/*
 * Fills a file's Properties window with its localized name, type, location, author, date, icon and
 * size, then updates the file data and finalizes the window's first spawn. The size title and
 * value are hidden for the file types listed in the deny list. The button closes the window.
 */
using Cysharp.Threading.Tasks;
using Files;
using Models;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using static Utils.DesktopExplorerUtils;
using static Utils.LocalizationUtils;
using Windows;
 
namespace Program
{
    public class PropertiesController : SoftwareController
    {
        [SerializeField] private Image fileImageIcon;
        [SerializeField] private TMP_Text fileDisplayName;
        [SerializeField] private TMP_Text fileTypeText;
        [SerializeField] private TMP_Text fileLocationText;
        [SerializeField] private TMP_Text fileSizeText;
        [SerializeField] private TMP_Text fileAuthorText;
        [SerializeField] private TMP_Text fileDateText;
        [SerializeField] private GameObject sizeTitle;
        [SerializeField] private Button gotItButton;

        /// <summary>
        /// File types whose size section is hidden instead of filled.
        /// </summary>
        private readonly HashSet<DEFileType> sizeSectionDenyList = new()
        {
            DEFileType.browser,
            DEFileType.wastebin,
            DEFileType.folder,
            DEFileType.mall
        };

        private void Awake()
        {
            // Fills the inherited WindowController that ConfigureFileData finalizes later.
            TryGetComponent(out WindowController);
        }

        private void Start()
        {
            gotItButton.onClick.AddListener(CloseProperties);
        }

        /// <summary>
        /// Each localized field is awaited in turn. The window is finalized only after all fields
        /// are set and the file data update has finished.
        /// </summary>
        public async UniTask ConfigureFileData(DEFile file)
        {
            fileDisplayName.text = await file.GetLocalizedDisplayName();
            fileTypeText.text = await file.type.GetDescriptiveFileType();
            string filePath = await file.GetLocalizedFilePath();
            // Diacritics are removed from the location path only. The other fields keep them.
            fileLocationText.text = RemoveDiacritics(filePath);
            fileAuthorText.text = file.GetFileAuthor();
            fileDateText.text = GetLocalizedFileDate(file.GetCreatedDate());
            fileImageIcon.sprite = file.data.GetIconSprite(FileRenderType.ExplorerFile);

            // For listed types the size text is never set, and both the title and the value are
            // hidden.
            if (sizeSectionDenyList.Contains(file.type))
            {
                sizeTitle.SetActive(false);
                fileSizeText.gameObject.SetActive(false);
            }
            else
            {
                fileSizeText.text = file.GetDisplayFileSize();
            }
            
            // update file data
            await FileIO.UpdateFileData(file, false, true);
            WindowController.FinalizeFirstTimeSpawning();
        }

        private void CloseProperties()
        {
            // Closes with the close-button animation, looking up the WindowController again
            // instead of using the one cached in Awake.
            base.gameObject.GetComponent<WindowController>().CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);
        }
        
        public override void ConfigureDefaultState() { }
    }
}
