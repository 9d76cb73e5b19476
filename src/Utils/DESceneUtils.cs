using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using OS;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace Utils
{
    /// <summary>
    /// Provides utility methods for scene management, including loading, unloading, and querying scenes.
    /// </summary>
    /// <remarks>This static class simplifies common scene management tasks such as loading scenes synchronously or
    /// asynchronously, unloading scenes, and retrieving information about loaded scenes.  It also supports operations like
    /// scene-based object searches, scene type queries, and reloading the active scene.  Use the predefined methods to
    /// streamline scene transitions and manage scene states efficiently.</remarks>
    public static class DESceneUtils
    {
        /// <summary>
        /// Before a single-mode load this holds the name of the scene that was active. The additive
        /// overloads instead store the name of the scene they load, so its meaning depends on which
        /// method ran last.
        /// </summary>
        public static string LastActiveSceneName;
        private static Action onNextSceneLoaded;
        
        /// <summary>
        /// Loads a specified scene using the provided load mode. If the scene is already loaded, the method exits without
        /// performing any action.
        /// </summary>
        /// <param name="scene">The scene to be loaded, represented by the <see cref="DEScene"/>.</param>
        /// <param name="mode">The load mode to use when loading the scene. The default value is <see
        /// cref="LoadSceneMode.Single"/>. Use <see cref="LoadSceneMode.Additive"/> to load the scene additively.</param>
        public static void LoadScene(DEScene scene, LoadSceneMode mode = LoadSceneMode.Single)
        {

            // Searches every loaded scene, not just the active one. A Single load of a scene
            // already open additively therefore does nothing, and the other scenes stay loaded.
            if(IsSceneLoaded(GetSceneName(scene)))
            {
                return;
            }
            // Read before LoadScene so it names the scene being left rather than the one coming
            // in.
            LastActiveSceneName = SceneManager.GetActiveScene().name;
            SceneManager.LoadScene(GetSceneName(scene), mode);
        }
        
        
        public static Scene GetCurrentActiveScene()
        {
            return SceneManager.GetActiveScene();
        }

        /// <summary>
        /// Reloads the currently active scene, restoring it to its initial state. All GameObjects and resources in the scene
        /// will be destroyed and reloaded.
        /// </summary>
        public static void ForceReloadScene()
        {
            // Goes straight to SceneManager rather than through LoadScene. LoadScene's
            // already-loaded check would always return early here, because the active scene is
            // loaded.
            LastActiveSceneName = SceneManager.GetActiveScene().name;    
            // Reload the active scene
            SceneManager.LoadScene(LastActiveSceneName, LoadSceneMode.Single); 
        }


        /// <summary>
        /// Loads the specified scene if it is not already loaded, or reloads it if it is currently active. 
        /// </summary>
        /// <remarks> This method determines whether the specified scene is the active scene. If it is not,
        /// it is loaded in single mode. If it is, it is reloaded to ensure it is refreshed
        /// to its initial state.</remarks>
        /// <param name="scene">The scene to load or reload, specified as a <see cref="DEScene"/>.</param>
        public static void LoadOrReloadScene(DEScene scene)
        {
            LastActiveSceneName = SceneManager.GetActiveScene().name;
            // Only the active scene is reloaded. A target that is open but not active falls
            // through to LoadScene, which returns without loading it again.
            if (LastActiveSceneName == GetSceneName(scene))
            {
                ForceReloadScene();
            }
            else
            {
                LoadScene(scene, LoadSceneMode.Single);
            }
        }

        /// <summary>
        /// Loads a scene additively and asynchronously.
        /// </summary>
        /// <param name="scene">The scene to load.</param>
        public static async UniTask LoadSceneAdditively(DEScene scene)
        {
            // Check if the scene is already loaded
            var sceneName = GetSceneName(scene);
            if(IsSceneLoaded(sceneName))
            {
                return;
            }
            // An additive load leaves the active scene unchanged, yet this records the incoming
            // scene's name, not the previously active one.
            LastActiveSceneName = sceneName;
            // Load the scene additively
            await AsyncOperationExtensions.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        }
        /// <summary>
        /// Takes a raw name so scenes with no DEScene entry can be loaded. The name is compared
        /// as-is against loaded scene names.
        /// </summary>
        public static async UniTask LoadSceneAdditively(string sceneName)
        {
            // Check if the scene is already loaded
            if(IsSceneLoaded(sceneName))
            {
                return;
            }
            LastActiveSceneName = sceneName;
            // Load the scene additively
            await AsyncOperationExtensions.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        }

        /// <summary>
        /// Loads a scene additively and asynchronously.
        /// </summary>
        /// <param name="scene">The scene to load.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the operation.</param>
        public static async UniTask LoadSceneAdditively(DEScene scene, System.Threading.CancellationToken cancellationToken)
        {
            // Check if the scene is already loaded
            var sceneName = GetSceneName(scene);
            if(IsSceneLoaded(sceneName))
            {
                return;
            }
            LastActiveSceneName = sceneName;
            // Load the scene additively
            await AsyncOperationExtensions.LoadSceneAsync(sceneName, LoadSceneMode.Additive, cancellationToken);
        }

        /// <summary>
        /// Unloads a scene asynchronously.
        /// </summary>
        /// <param name="scene">The scene to unload.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the operation.</param>
        public static async UniTask UnloadScene(DEScene scene, System.Threading.CancellationToken cancellationToken)
        {
            // Check if the scene is loaded
            var sceneName = GetSceneName(scene);
            // GetSceneByName yields an invalid Scene when no scene of that name is open, and its
            // isLoaded is false. A missing scene therefore logs a warning instead of reaching
            // UnloadSceneAsync.
            if(SceneManager.GetSceneByName(sceneName).isLoaded)
            {
                // Unload the scene
                var task = SceneManager.UnloadSceneAsync(sceneName);
                // Logged after the unload has started but before it is awaited.
                Debug.Log($"Unloading scene: {sceneName}");
                // Cancelling the token ends this wait with an OperationCanceledException thrown to
                // the caller.
                await task.ToUniTask(cancellationToken: cancellationToken);
            }
            else
            {
                Debug.LogWarning($"Couldn't unload Scene '{sceneName}'.");
            }
        }

        /// <summary>
        /// Unloads a scene asynchronously.
        /// </summary>
        /// <param name="scene">The scene to unload.</param>
        public static async UniTask UnloadScene(DEScene scene)
        {
            // Check if the scene is loaded
            var sceneName = GetSceneName(scene);
            if(SceneManager.GetSceneByName(sceneName).isLoaded)
            {
                // Unload the scene
                var task = SceneManager.UnloadSceneAsync(sceneName);
                Debug.Log($"Unloading scene: {sceneName}");
                // Awaited through UniTask's AsyncOperation awaiter. With no token, this waits
                // until Unity finishes the unload.
                await task;
            }
            else
            {
                Debug.LogWarning($"Couldn't unload Scene '{sceneName}'.");
            }
        }

        /// <summary>
        /// Retrieves the name of the scene associated with the specified <see cref="DEScene"/> value.
        /// </summary>
        /// <param name="scene">The <see cref="DEScene"/> value representing the scene whose name is to be retrieved.</param>
        /// <returns>The name of the scene corresponding to the specified <see cref="DEScene"/> value.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the <paramref name="scene"/> value does not correspond to a valid scene.</exception>
        public static string GetSceneName(DEScene scene)
        {
            // Every DEScene overload resolves names here first. Each returned string must equal
            // the scene name Unity reports, or loads fail and IsSceneLoaded stays false for that
            // entry.
            switch (scene)
            {
                case DEScene.IntroSequence:
                    return "Sqnc_LogoCards";
                case DEScene.BIOSSettings:
                    return "SettingsScreen";
                case DEScene.TitleScreen:
                    return "TitleScreen";
                case DEScene.Login:
                    return "LoginScreen";
                case DEScene.HalibutDesktop:
                    return "HalibutDesktopScene";
                case DEScene.MaxDesktop:
                    return "M4x1musDesktopScene";
                case DEScene.AdminDesktop:
                    return "AdminDesktopScene";
                case DEScene.HalibutPSOD:
                    return "Sqnc_HalibutCrashPSOD";
                case DEScene.EyeBSOD:
                    return "eyeBSOD";
                case DEScene.BootUp:
                    return "Sqnc_BootUp";
                case DEScene.MontsRoom:
                    return "NextRooms_K4m4r3n4RoomScene";
                case DEScene.CJRoom:
                    return "NextRooms_CJRoomScene";
                case DEScene.HazelRoom:
                    return "NextRooms_HazelRoomScene";
                case DEScene.DJSwabRoom:
                    return "NextRooms_DJSwabRoomScene";
                case DEScene.FemurRoom:
                    return "NextRooms_FemurRoomScene";
                case DEScene.StrgrmRoom:
                    return "NextRooms_StrgrmRoomScene";
                case DEScene.YuggothRoom:
                    return "NextRooms_YuggothRoomScene";
                case DEScene.NextRoomHallway:
                    return "NextRooms_Hallway";
                case DEScene.NextRoomMall:
                    return "NextRooms_Mall_exe";
                case DEScene.NextRoomsSandbox:
                    return "NextRooms_Mall_Sandbox";
                case DEScene.NextRoomsMallFirstFloor:
                    return "NextRooms_FirstFloor";
                case DEScene.NextRoomTimeMaze:
                    return "NextRooms_TimeMaze";
                case DEScene.NextRoomMagicStore:
                    return "NextRooms_Mall_MagicStore";
                case DEScene.NextRoomVHSStore:
                    return "NextRooms_Mall_VhsStore";
                case DEScene.NextRoomPetStore:
                    return "NextRooms_Mall_PetStore";
                case DEScene.NextRoomArtStore:
                    return "NextRooms_Mall_ArtStore";
                case DEScene.NextRoomJanitorCloset:
                    return "NextRooms_Mall_JanitorCloset";
                case DEScene.NextRoomsMallSecondFloor:
                    return "NextRooms_SecondFloor";
                case DEScene.NextRoomMusicStore:
                    return "NextRooms_Mall_MusicStore";
                case DEScene.NextRoomArcade:
                    return "NextRooms_Mall_Arcade";
                case DEScene.NextRoomUnderConstruction:
                    return "NextRooms_Mall_UnderConstruction";
                case DEScene.NextRoomPhotoLab:
                    return "NextRooms_Mall_PhotoLab";
                case DEScene.MaxRoom:
                    return "NextRooms_MaxRoomScene";
                case DEScene.NextRoomTimeMazeStaircaseExit:
                    return "NextRooms_TimeMaze_Staircase_Exit";
                case DEScene.NextRoomTimeMazeArtShopExit:
                    return "NextRooms_TimeMaze_ArtShop_Exit";
                case DEScene.Elevator:
                    return "NextRooms_Mall_Elevator";
                case DEScene.AdminPSOD:
                    return "Sqnc_AdminCrashPSOD";
                case DEScene.GuppyMaxRoom:
                    return "CH3_NextRooms_MaxRoomScene";
                case DEScene.GuppyStoreRoom:
                    return "CH3_NextRooms_StoreScene";
                case DEScene.GuppyTowerRoom:
                    return "Tower_GuppyRoom";
                case DEScene.GuppyPSOD:
                    return "Sqnc_GuppyCrashPSOD";
                case DEScene.SafeModeDesktop:
                    return "SafeModeDesktopScene";
                case DEScene.MaxPostMallFullScreenSequence:
                    return "NextRooms_Mall_FSS";
                case DEScene.AdminInterludeFullScreenSequence:
                    return "AdminInterlude_FSS";
                case DEScene.SafeModeFullScreenSequence:
                    return "SafeMode_Last_FSS";
                case DEScene.GuppyDesktop:
                    return "GuppyDesktopScene";
                case DEScene.ThreeYearsLater:
                    return "Sqnc_ThreeYearsLater";
                case DEScene.Credits:
                    return "Sqnc_EndCredits";
                case DEScene.LanguagePicker:
                    return "LanguagePicker";
                case DEScene.SafeModeEyePSOD:
                    return "SafeModeEyeBSOD";
                // Reached by enum members with no case and by integers cast to DEScene. The
                // exception surfaces from every DEScene-based method, including the already-loaded
                // checks.
                default:
                    throw new ArgumentOutOfRangeException(nameof(scene), scene, null);
            }
        }
        
        /// <summary>
        /// Loads a scene asynchronously by name.
        /// </summary>
        /// <param name="sceneName">The name of the scene to load.</param>
        /// <param name="mode">The load mode to use when loading the scene.</param>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Unlike LoadScene, this has no already-loaded guard. The returned operation is left
            // to the caller, who may await it or hold its activation.
            LastActiveSceneName = SceneManager.GetActiveScene().name;
            var loadParameters = new LoadSceneParameters(mode);
            return SceneManager.LoadSceneAsync(sceneName, loadParameters);
        }

        /// <summary>
        /// Check if a scene is loaded.
        /// </summary>
        /// <param name="sceneName">The name of the scene to check.</param>
        /// <returns>True if the scene is loaded; otherwise, false.</returns>
        public static bool IsSceneLoaded(string sceneName)
        {
            // sceneCount also counts scenes still loading or unloading. The isLoaded test treats
            // those as not loaded, so a load in progress does not stop a second one from starting.
            for (var i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                if (scene.name == sceneName && scene.isLoaded)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether a specified Desktop Explorer scene is currently loaded in the scene manager.
        /// </summary>
        /// <param name="deScene">The Desktop Explorer scene to check.</param>
        /// <returns><see langword="true"/> if the specified scene is loaded; otherwise, <see langword="false"/>.</returns>
        public static bool IsSceneLoaded(DEScene deScene )
        {
            // Same scan as the string overload, after mapping the enum to its name. An unmapped
            // value throws before any scene is checked.
            var sceneName = GetSceneName(deScene);
            
            for (var i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                if (scene.name == sceneName && scene.isLoaded)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether any loaded scene is of the specified type, optionally excluding a specific scene.
        /// </summary>
        /// <param name="sceneType">The type of scene to check for.</param>
        /// <param name="excludeScene">An optional scene to exclude from the check. If not specified, no scene is excluded.</param>
        /// <returns><see langword="true"/> if a loaded scene of the specified type exists and is not equal to the excluded scene;
        /// otherwise, <see langword="false"/>.</returns>
        public static bool AnySceneTypeActive(DESceneType sceneType, Scene? excludeScene = null)
        {
            for (var i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                // The exclusion compares Scene handles, so another loaded copy of the same scene
                // still counts. Because of the short-circuit order, GetSceneType is only called
                // for loaded, non-excluded scenes.
                if(scene.isLoaded && (excludeScene is null || !scene.Equals(excludeScene.Value)) && DesktopExplorerUtils.GetSceneType(scene) == sceneType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds and returns the first <see cref="GameObject"/> in the specified scene that matches the given name.
        /// </summary>
        /// <remarks>This method searches through the scenes currently loaded in the <see cref="SceneManager"/>.
        /// It checks both the name of the scene and the name of the GameObjects within it. The search includes all root
        /// GameObjects and their deep children.</remarks>
        /// <param name="sceneName">The name of the scene to search within.</param>
        /// <param name="gameObjectName">The name of the GameObject to find.</param>
        /// <returns>The <see cref="GameObject"/> with the specified name if found; otherwise, <see langword="null"/>.</returns>
        public static GameObject FindObjectInScene(string sceneName, string gameObjectName)
        {
            for (var i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene sceneAt = SceneManager.GetSceneAt(i);
                // If the same scene is open more than once, the copy with the lowest index is
                // searched first and its match wins.
                if (!sceneAt.isLoaded || sceneAt.name != sceneName) continue;
                foreach (GameObject root in sceneAt.GetRootGameObjects())
                {
                    // Each root is tested before its subtree, and a root's whole subtree is
                    // searched before the next root. The first match in hierarchy order is
                    // returned, inactive objects included.
                    if (root.name == gameObjectName) return root;
                    Transform child = root.transform.FindDeepChild(gameObjectName);
                    if(child) return child.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds an object of the specified type within the scene with the given name.
        /// </summary>
        /// <remarks>This method searches the root game objects of the specified scene, including their child
        /// objects,  for a component or object of the specified type. The search includes inactive objects.</remarks>
        /// <typeparam name="T">The type of the object to find. Must derive from <see cref="UnityEngine.Object"/>.</typeparam>
        /// <param name="sceneName">The name of the scene to search in. The scene must be loaded.</param>
        /// <returns>The first object of type <typeparamref name="T"/> found in the specified scene, or <see langword="null"/> if
        /// no such object is found or the scene is not loaded.</returns>
        public static T FindObjectOfTypeInScene<T>(string sceneName) where T : UnityEngine.Object
        {
            // GetSceneByName returns an invalid Scene when none is loaded under that name. The
            // Scene overload then logs a warning and returns null.
            var scene = SceneManager.GetSceneByName(sceneName);
            return FindObjectOfTypeInScene<T>(scene);
        }
        
        /// <summary>
        /// Finds an object of the specified type within the given scene.
        /// </summary>
        /// <remarks>This method iterates through the root game objects of the specified scene and searches for a
        /// component of the specified type in the object itself or its children. Inactive objects are included in the
        /// search.</remarks>
        /// <typeparam name="T">The type of the object to find. Must derive from <see cref="UnityEngine.Object"/>.</typeparam>
        /// <param name="scene">The scene in which to search for the object. The scene must be valid and loaded.</param>
        /// <returns>The first object of type <typeparamref name="T"/> found in the specified scene, or <see langword="null"/> if
        /// no such object exists or the scene is not valid or loaded.</returns>
        public static T FindObjectOfTypeInScene<T>(Scene scene) where T : UnityEngine.Object
        {
            // Both checks are needed: a valid scene can still be loading, and roots are only read
            // from a loaded scene.
            if (!scene.IsValid() || !scene.isLoaded)
            {
                Debug.LogWarning($"Scene {scene.name} is not valid or not loaded");
                return null;
            }

            foreach (GameObject root in scene.GetRootGameObjects())
            {
                // Logs every root visited, up to and including the one holding the match.
                Debug.Log($"RootObject: {root.name}");
                // Passing true includes inactive objects. The root's own components are checked
                // before those of its children.
                T component = root.GetComponentInChildren<T>(true);
                if (component) return component;
            }

            return null;
        }

        /// <summary>
        /// Finds and returns the first <see cref="GameObject"/> with the specified name across all loaded scenes.
        /// </summary>
        /// <remarks>This method iterates through all loaded scenes and their root GameObjects, including their deep
        /// children, to locate a GameObject with the specified name. If a match is found, the method returns the corresponding
        /// <see cref="GameObject"/>. Otherwise, it returns <see langword="null"/>.</remarks>
        /// <param name="gameObjectName">The name of the <see cref="GameObject"/> to search for.</param>
        /// <returns>The <see cref="GameObject"/> with the specified name if found; otherwise, <see langword="null"/>.</returns>
        public static GameObject FindObjectInAllScenes(string gameObjectName)
        {
            for (var i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                if (!scene.isLoaded) continue;
                foreach (GameObject root in scene.GetRootGameObjects())
                {
                    if (root.name == gameObjectName) return root;
                    Transform child = root.transform.FindDeepChild(gameObjectName);
                    if(child) return child.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieves all objects of the specified type within a given scene.
        /// </summary>
        /// <remarks>This method iterates through the root game objects of the specified scene and collects all
        /// objects of type <typeparamref name="T"/>, including those nested within child game objects.</remarks>
        /// <typeparam name="T">The type of objects to search for. Must derive from <see cref="UnityEngine.MonoBehaviour"/>.</typeparam>
        /// <param name="sceneName">The name of the scene to search within. The scene must be loaded.</param>
        /// <returns>A list of objects of type <typeparamref name="T"/> found in the specified scene.  Returns an empty list if
        /// the scene is not loaded or no objects of the specified type are found.</returns>
        public static List<T> FindObjectsOfTypeInScene<T>(string sceneName) where T : MonoBehaviour
        {
            Scene scene = SceneManager.GetSceneByName(sceneName);
            List<T> objects = new List<T>();
            // An invalid or unloaded scene gives an empty list, never null, and unlike the
            // single-object search nothing is logged.
            if (!scene.IsValid() || !scene.isLoaded)
            {
                return objects;
            }
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                // Inactive objects are included. Results follow root order, then hierarchy order
                // within each root.
                objects.AddRange(root.GetComponentsInChildren<T>(true));
            }
            return objects;
        }

        /// <summary>
        /// Finds all objects of the specified type across all currently loaded scenes.
        /// </summary>
        /// <remarks>This method searches through all loaded scenes and their root GameObjects, including nested
        /// child GameObjects, to find components of the specified type. Inactive objects are also included in the search
        /// results. The operation is performed synchronously and may impact performance in scenes with a large number of
        /// GameObjects.</remarks>
        /// <typeparam name="T">The type of object to search for. Must derive from <see cref="UnityEngine.MonoBehaviour"/>.</typeparam>
        /// <returns>A list of objects of type <typeparamref name="T"/> found in all loaded scenes. The list will be empty if no
        /// matching objects are found.</returns>
        public static List<T> FindAllObjectsOfTypeAcrossScenes<T>() where T : MonoBehaviour
        {
            List<T> objects = new List<T>();

            for (var sceneIndex = 0; sceneIndex < SceneManager.sceneCount; sceneIndex++)
            {
                Scene scene = SceneManager.GetSceneAt(sceneIndex);
                // Scenes still loading or unloading are skipped, so their objects are not
                // collected.
                if (!scene.isLoaded) continue;
                foreach (GameObject root in scene.GetRootGameObjects())
                {
                    objects.AddRange(root.GetComponentsInChildren<T>(true));
                }
            }
            return objects;
        }

        /// <summary>
        /// Disables all objects in the specified scene by setting their active state to false.
        /// </summary>
        /// <remarks>This method iterates through all root game objects in the specified scene and disables them.
        /// Use this method to deactivate all objects in a scene, such as during scene unloading or temporary disabling of
        /// scene content.</remarks>
        /// <param name="scene">The scene containing the objects to be disabled. The scene must be valid and loaded.</param>
        public static void DisableAllObjectsInScene(Scene scene)
        {
            // Only roots are switched, and children keep their own active flags, so
            // EnableAllObjectsInScene brings them back as they were. A root that was already
            // inactive beforehand ends up active after the pair.
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                root.SetActive(false);
            }

            Debug.Log($"All objects in scene {scene.name} have been disabled.");
        }
        
    	/// <summary>
    	/// OnEnable on components that become active runs inside this loop, before the log line.
    	/// </summary>
    	public static void EnableAllObjectsInScene(Scene scene)
        {
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                root.SetActive(true);
            }

            Debug.Log($"All objects in scene {scene.name} have been enabled.");
        }
    }
}
