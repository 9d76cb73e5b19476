/*
 * Saves and restores which program windows are open on the desktop. Initialize reads the stored
 * session and reopens each saved window in sorting order. For each one it rebuilds the spawn
 * anchor, position, size, closable and minimizable flags, title glitch and, for browsers, the last
 * website, then raises a session-finished-loading event. WriteSession, also run on application
 * quit, snapshots the open software windows back into the session. ResetSession overwrites it with
 * an empty list. Awake keeps a single instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OS;
using Cysharp.Threading.Tasks;
using Desktop;
using Files;
using Models;
using Program.WebSurfer;
using Progress;
using UnityEngine;
using Event;
using Windows;
using Debug = UnityEngine.Debug;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Sirenix.Utilities;
using TMPro;
using UnityEngine.UI;

namespace Program
{
    public class SessionController : SceneBootstrappable
    {
        TaskbarController taskbarController;

        private static SessionController instance;
        public static SessionController Instance
        {
            get
            {
                // Falls back to a scene search if Awake has not run yet. Unity's bool check is
                // false for a destroyed object, so a destroyed instance is looked up again.
                if(instance) return instance;
                instance = FindObjectOfType<SessionController>();
                return instance;
            }
        }

        #region Running

        /// <summary>
        /// Awaiting ReadSession means this completes only after every saved window has been tried.
        /// </summary>
        public override async UniTask Initialize()
        {
            taskbarController = FindObjectOfType<TaskbarController>();

            await ReadSession();

        }

        #endregion

        #region Unity Lifecycle

        void Awake()
        {
            // The first instance to wake claims the singleton, and any later one destroys its
            // whole GameObject.
            if(!instance)
            {
                instance = this;
            } else if(instance != this) {
                Destroy(gameObject);
            }
        }

        #endregion
        
        #region Session

        private static async UniTask ReadSession()
        {
            DESession session = FileIO.ReadUserSession();

            List<DEOpenSoftware> savedSoftware = session.openSoftware;
            
            
            // Windows open from the lowest saved canvas sorting order to the highest.
            foreach (DEOpenSoftware software in savedSoftware.OrderBy(software => software.sortingLayer))
            {
                // A failure on one window is logged and the loop moves on, so one bad entry stops
                // neither the others nor the finished event. Failures include an unreadable
                // directory or an unknown spawning type.
                try
                {
                    DEDirectory parentDir = await FileIO.PrepareDirectoryForRender(software.data.parentDirectoryID);
                    DEFile? filepath = parentDir.GetFile(software.GetFilePath());

                    if (filepath != null)
                    {
                        // WriteSession stores the enum's name. Enum.Parse throws on a name it
                        // doesn't know, which lands in the catch below.
                        WindowSpawningType windowSpawningType =
                            (WindowSpawningType)Enum.Parse(typeof(WindowSpawningType), software.windowSpawningType);

                        // The Y position is passed back as stored, which is the negated anchored Y
                        // from WriteSession.
                        WindowRecipe windowRecipe = new WindowRecipe(
                            filepath.Value.type.GetSoftwareType(),
                            filepath.Value.GetFilepath(),
                            windowSpawningType,
                            new Vector2(software.Xposition, software.Yposition),
                            new Vector2(software.width, software.height));

                        WindowController windowController =
                            await filepath.Value.data.OpenFileAction(windowRecipe);

                        // The null-conditional calls skip the flags when OpenFileAction returned
                        // no window.
                        windowController?.SetCanCloseWindow(software.isClosable);
                        windowController?.SetCanMinimizeWindow(software.isMinimizable);
                        
                        if (software.WindowTitleGlitched)
                        {
                            windowController.SetTitleGlitch(true);
                        }

                        if (!software.webSurferWebsite.IsNullOrWhitespace() &&
                            software.softwareType == DESoftwareType.Browser)
                        {
                            // Navigate to website
                            await (windowController?.GetComponent<WebSurferController>()).DidNavigate(software.webSurferWebsite);
                        }

                    }
                    else
                    {
                        Debug.LogWarning("Unable to read file in session " + software.GetFilePath());
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("Unable to open directory " + software.data.parentDirectoryID + " - " + ex.Message);
                    continue;
                }
                
            }

            // Fire off an event that session has finished loading.
            DEOSEvent.Sender.SendSessionFinishedLoadingEvent();
        }

        /// <summary>
        /// Maps a RectTransform pivot to the spawn anchor at the same corner or centre, so (0, 1)
        /// is TopLeft. Unity's Vector2 equality is approximate. Any other pivot, such as (0.5, 1),
        /// falls back to OSDriven.
        /// </summary>
        private WindowSpawningType GetWindowSpawningTypeFromPivot(Vector2 windowPivot)
        {
            if (windowPivot == new Vector2(0f, 1f))
            {
                return WindowSpawningType.TopLeft;
            }
            if (windowPivot == new Vector2(0.5f, 0.5f)) 
            {
                return WindowSpawningType.Centered;
            }
            if (windowPivot == new Vector2(1f, 1f))
            {
                return WindowSpawningType.TopRight;
            }
            if (windowPivot == new Vector2(1f, 0f))
            {
                return WindowSpawningType.BottomRight;
            }
            if (windowPivot == new Vector2(0f, 0f))
            {
                return WindowSpawningType.BottomLeft;
            }

            return WindowSpawningType.OSDriven;
        }

        /// <summary>
        /// With the stored list empty, the next ReadSession reopens nothing.
        /// </summary>
        public async void ResetSession()
        {
            await FileIO.WriteUserSession(new DESession { openSoftware = new List<DEOpenSoftware>()  });
        }

        public async void WriteSession()
        {
            DESession session = new DESession();
            // Only windows with a SoftwareController and not in Cutscene mode are saved. The last
            // filter also drops entries whose data has no filename and windows that depend on
            // another window.
            IEnumerable<DEOpenSoftware> savedSoftware = DEWindowManager.Instance.GetAllWindows()
                .Where(windowController => windowController.GetComponent<SoftwareController>())
                .Where(windowController => windowController.windowMode != WindowMode.Cutscene)
                .Select( go =>
                {
                    WindowController windowController = go.GetComponent<WindowController>();
                    RectTransform rt = go.GetComponent<RectTransform>();
                    Vector2 anchoredPosition = rt.anchoredPosition;
                    Canvas canvas = go.GetComponent<Canvas>();
                    SoftwareController softwareController = go.GetComponent<SoftwareController>();

                    // Y is stored negated. The pivot is saved as the enum name so ReadSession can
                    // parse it back, and the canvas sorting order becomes sortingLayer, which sets
                    // the reopen order.
                    DEOpenSoftware openSoftware = new DEOpenSoftware
                    {
                        data = softwareController.SoftwareSessionData,
                        // When the window is minimized, we don't update the width or height on the recPic.
                        width= windowController.IsMinimized() ? windowController.GetLastWindowSize().x : rt.sizeDelta.x,
                        height=windowController.IsMinimized() ? windowController.GetLastWindowSize().y : rt.sizeDelta.y,
                        // When the window is minimized, we don't update the anchored position on the rt.
                        Xposition= windowController.IsMinimized() ? windowController.GetLastWindowAnchoredPosition().x : anchoredPosition.x,
                        Yposition= windowController.IsMinimized() ? windowController.GetLastWindowAnchoredPosition().y * -1 : anchoredPosition.y * -1,
                        windowSpawningType=GetWindowSpawningTypeFromPivot(rt.pivot).ToString(),
                        sortingLayer = canvas.sortingOrder,
                        dependsOn = windowController.DependsOnWindow,
                        isClosable = windowController.IsClosable,
                        isMinimizable = windowController.IsMinimizable,
                        softwareType = windowController.softwareType,
                        webSurferWebsite = windowController.softwareType == DESoftwareType.Browser ?
                            windowController.GetComponent<WebSurferController>().GetCurrentLocation() : null,
                        WindowTitleGlitched = windowController.isTitleGlitching
                    };

                    return openSoftware;
                }).Where(openSoftware => openSoftware.data.filename != null && openSoftware.dependsOn == DESoftwareType.Unknown);

            // ToList runs the deferred query here, so window state is captured before the file
            // write.
            session.openSoftware = savedSoftware.ToList();
            
            await FileIO.WriteUserSession(session);
        }

        private void OnApplicationQuit()
        {
            // WriteSession is async void, so this call does not wait for the write to finish.
            WriteSession();
        }
        
        #endregion

        /// <summary>
        /// Desktop is reported as the only target scene.
        /// </summary>
        public override DESceneType[] GetTargetScenes()
        {
            return new[] { DESceneType.Desktop };
        }
    }

}
