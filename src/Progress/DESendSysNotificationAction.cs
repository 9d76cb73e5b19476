/*
 * Sends a system notification whose description comes from a localization key. The description is
 * filled in one of three ways: with no placeholder arguments, with the configured string
 * arguments, or with one file path built from localized folder and file names. The async path is
 * bridged into the coroutine, so the notification goes out before the end-of-frame wait.
 */
using System;
using System.Collections;
using System.Linq;
using Cysharp.Threading.Tasks;
using Event;
using UnityEngine;
using Utils;

namespace Progress
{
    public class DESendSysNotificationAction : DEAction
    {
        [SerializeField] private DESystemNotificationType notificationType;
        [SerializeField] private string descriptionLocKey;
        [SerializeField] private bool hasDescriptionArgs;
        [SerializeField] private string[] descriptionArgs;
        [SerializeField] private bool isFilepath;
        [SerializeField] private string folder;
        [SerializeField] private string filename;
        [SerializeField] private string extension;
        public Actions.DEActionId ActionId => Actions.DEActionId.SendSystemNotification;
        public bool IsDebugIgnorable => false;
        
        public IEnumerator Execute()
        {
            if (hasDescriptionArgs)
            {
                if (isFilepath)
                {
                    // ToCoroutine makes this yield wait until both localized names are fetched and
                    // the notification has been sent.
                    yield return UniTask.ToCoroutine(async () =>
                    {
                        var localizedFolder = await LocalizationUtils.GetLocalizedFileNamesString(folder);
                        var localizedFilename = await LocalizationUtils.GetLocalizedFileNamesString(filename);

                        // For example, folder docs, filename notes and extension txt give the
                        // localized docs name, a slash, the localized notes name and .txt. The
                        // extension itself is not localized.
                        var filepath = localizedFolder + "/" + localizedFilename + "." + extension;
                        DESysNotificationEvent.Sender.SendSystemNotificationWithDescriptionPlaceholderArgs(notificationType, descriptionLocKey, new System.Collections.Generic.List<object>{filepath});
                    });
                }
                else
                {
                    // Each configured string becomes one placeholder argument, in array order. The
                    // array must be set here because Cast is called on it.
                    DESysNotificationEvent.Sender.SendSystemNotificationWithDescriptionPlaceholderArgs(notificationType, descriptionLocKey, descriptionArgs.Cast<object>().ToList());
                }
            }
            else
            {
                DESysNotificationEvent.Sender.SendSystemNotification(notificationType, descriptionLocKey);
            }
            
            yield return new WaitForEndOfFrame();
        }
        
    }
}
