/*
 * Timeline clip that shows floating text in a full-screen sequence. The asset turns its Inspector
 * settings into an FSSFloatingTextRecipe, with letterbox modes overriding the layout. When the
 * clip starts, the behaviour spawns the text once through FSSFloatingTextManager. It can also hook
 * the typewriter's finish event to skip the rest of the clip. All floating text is cleared when
 * the clip pauses at or near its end.
 */
namespace Cutscene.FullScreenSequence
{
    using OS.FullScreenSequence.UI;
    using System;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Playables;

    [Serializable]
    public class SpawnFloatingTextAsset : PlayableAsset
    {
        [SerializeField] DEFSSSpeaker speaker;
        [SerializeField] bool hasHeaderText;
        [SerializeField] string headerText;
        [SerializeField] float typeWriterStartDelay;
        [SerializeField] string text;
        [SerializeField] FloatingTextSpawningType spawningType = FloatingTextSpawningType.TopLeft;
        [SerializeField] FSSTextMode fssTextMode;
        [SerializeField] TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        [SerializeField] Vector2 customSize;
        [SerializeField] Vector2 offset;
        [SerializeField] bool flushAfterComplete;
        [SerializeField] int fontSize = 48;
        [SerializeField] bool userCharacterTypeWriter = true;
        [SerializeField] bool useFullScreenBackground;
        [SerializeField] bool forceFlushAfterFinishingClip;
        [SerializeField] bool skipOnTypewriterEnd;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<SpawnFloatingTextBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();

            // The letterbox modes overwrite the serialized layout fields on the asset itself.
            // Example: BottomLetterbox gives BottomLeft, size (0,0), offset (100,-50) and top-left
            // alignment, and those values stay on the asset for later calls.
            if (fssTextMode == FSSTextMode.BottomLetterbox) {
                spawningType = FloatingTextSpawningType.BottomLeft;
                customSize = Vector2.zero;
                offset = new Vector2(100, -50);
                alignment = TextAlignmentOptions.TopLeft;
            } else if (fssTextMode == FSSTextMode.TopLetterbox) {
                spawningType = FloatingTextSpawningType.TopLeft;
                customSize = Vector2.zero;
                offset = new Vector2(100, 50);
                alignment = TextAlignmentOptions.TopLeft;
            }
            
            // The header is passed as null when hasHeaderText is off, even if headerText holds
            // text. The colour argument is new Color(), which is transparent black (0,0,0,0).
            var floatingTextRecipe = new FSSFloatingTextRecipe(
                spawningType, 
            hasHeaderText ? headerText : null,
                text,
                alignment, 
                flushAfterComplete, 
                offset, 
                customSize,
                fontSize,
                useFullScreenBackground,
                userCharacterTypeWriter,
                new Color(),
                typeWriterStartDelay,
                skipOnTypewriterEnd,
                speaker);
            
            // ForceFlushAfterFinishingClip is copied over, but the behaviour below does not read
            // it.
            behaviour.FloatingTextRecipe = floatingTextRecipe;
            behaviour.ForceFlushAfterFinishingClip = forceFlushAfterFinishingClip;
            return playable;
        }
    }

    public class SpawnFloatingTextBehaviour : PlayableBehaviour
    {
        public FSSFloatingTextRecipe FloatingTextRecipe;
        /// <summary>
        /// Each CreatePlayable call makes a new behaviour, so this flag allows one spawn per built
        /// graph. It stops repeat spawns when the clip resumes after a pause.
        /// </summary>
        bool hasStarted;
        const float AnimationEpsilon = 0.1f;
        public bool ForceFlushAfterFinishingClip;
        
        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            // In edit-mode preview, the text is not spawned and hasStarted stays false, which also
            // stops the cleanup in OnBehaviourPause.
            if (!Application.isPlaying || hasStarted)
                return;

            hasStarted = true;
            
            FSSFloatingTextManager.Instance.SpawnFloatingText(FloatingTextRecipe);
            // The finish hook is attached only when the recipe asks to skip on typewriter end. It
            // assumes activeTextController is the controller just spawned.
            if (!FloatingTextRecipe.SkipOnTypewriterEnd) return;
            var textController = FSSFloatingTextManager.Instance.activeTextController;
            if (textController) {
                textController.OnTypewriterFinished += () =>
                {
                    // The graph's resolver is normally the PlayableDirector that plays the
                    // timeline. If it is not one, the skip is logged and dropped.
                    var director = playable.GetGraph().GetResolver() as PlayableDirector;
                    if (!director) {
                        Debug.LogError("somehow playing a behaviour without a director?");
                        return;
                    }
                    var cutsceneController = director.GetComponent<OS.FullScreenSequence.Cutscene.FSSCutsceneController>();
                    if (!cutsceneController) {
                        // The fallback searches the scene for any FSSCutsceneController when the
                        // director's GameObject has none. If neither is found, the
                        // null-conditional call does nothing.
                        cutsceneController = UnityEngine.Object.FindObjectOfType<OS.FullScreenSequence.Cutscene.FSSCutsceneController>();
                    }
                    cutsceneController?.ResumeAndSkipCurrentClip();
                };
            }
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (!hasStarted)
                return;

            var time = playable.GetTime();
            var duration = playable.GetDuration();

            // Cleanup runs only when the pause happens within 0.1 s of the clip's end. Example:
            // with a 5.0 s clip, a pause at 4.95 s clears all floating text, while a mid-clip
            // pause at 3.0 s leaves it on screen.
            if (time >= duration - AnimationEpsilon)
                FSSFloatingTextManager.Instance.CleanupAllFloatingText();
        }
    }
}
