/*
 * Timeline clip that opens a file at a fixed path. The asset copies the path, spawning type and
 * screen position onto the behaviour. When the clip starts, the file is read and a window recipe
 * is built from the file's own type and filepath. The file's data then performs its open action
 * with that recipe.
 */
namespace Cutscene.File
{
    using System;
    using Files;
    using Models;
    using Progress;
    using UnityEngine;
    using UnityEngine.Playables;
    using Windows;

    public class OpenFileAsset : PlayableAsset
    {
        [SerializeField] private string filepathToOpen;
        [SerializeField] private WindowSpawningType spawningType;
        [SerializeField] private float screenPositionX;
        [SerializeField] private float screenPositionY;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<OpenFileBehavior>.Create(graph);
            var behaviour = playable.GetBehaviour();
            behaviour.filepathToOpen = filepathToOpen;
            behaviour.spawningType = spawningType;
            behaviour.xPosition = screenPositionX;
            behaviour.yPosition = screenPositionY;
            return playable;
        }
    }

    public class OpenFileBehavior : PlayableBehaviour
    {
        public string filepathToOpen;
        public float xPosition;
        public float yPosition;
        public WindowSpawningType spawningType;

        /// <summary>
        /// Because this is async void, the timeline does not wait for the read. The window can open
        /// after the clip has moved on, and a failed read is not reported back to the timeline.
        /// </summary>
        public override async void OnBehaviourPlay(Playable playable, FrameData info)
        {
            var file = await FileIO.ReadFileFromFilePath(filepathToOpen);
            // The software type comes from the loaded file's type, not from the clip, so the same
            // clip opens whatever program matches the file.
            var windowRecipe = new WindowRecipe(file.type.GetSoftwareType(),
                file.GetFilepath(),
                spawningType,
                new Vector2(xPosition, yPosition));

            // The file's data object decides how to open itself with the recipe.
            file.data.OpenFileAction(windowRecipe);
        }
    }
}
