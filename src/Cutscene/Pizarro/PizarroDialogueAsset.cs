/*
 * Timeline clip asset that sets up a PizarroDialogueBehavior with the dialogue id, animation,
 * mode, spawn type and screen offsets. It works out two settings when the graph is built: the
 * window spawning type and whether the dialogue is unskippable.
 */
using Program;
using UnityEngine;
using UnityEngine.Playables;
using Windows;

namespace Cutscene.Pizarro {
    public class PizarroDialogueAsset : PlayableAsset {
        /// <summary>
        /// Decides how the behaviour picks the dialogue's screen position. Only Custom uses the X
        /// and Y offsets.
        /// </summary>
        public enum PizarroSpawnType {
            Default,
            CenteredOnMouse,
            Custom
        }

        [SerializeField] public string dialogueID;

        [SerializeField] private DEPizarroAnimation animation;

        [SerializeField] private PizarroSpawnType spawnType;

        [SerializeField] private WindowSpawningType windowSpawningType;
        [SerializeField] private float screenPositionOffsetX;
        [SerializeField] private float screenPositionOffsetY;
        [SerializeField] private DEPizarroMode pizarroMode;
        [SerializeField] private bool isUnskippable;
        private CutsceneController cutsceneController;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<PizarroDialogueBehavior>.Create(graph);
            var behaviour = playable.GetBehaviour();

            behaviour.DialogueId = dialogueID;
            behaviour.PizarroMode = pizarroMode;
            behaviour.Animation = animation;
            behaviour.SpawnType = spawnType;
            behaviour.ScreenPositionX = screenPositionOffsetX;
            behaviour.ScreenPositionY = screenPositionOffsetY;
            // Default always spawns at BottomRight and ignores the inspector's windowSpawningType.
            // The other spawn types pass that field through.
            behaviour.WindowSpawningType =
                spawnType == PizarroSpawnType.Default ? WindowSpawningType.BottomRight : windowSpawningType;
            // Only RMCutsceneMode uses the isUnskippable checkbox. Any other mode is forced to
            // unskippable, so a non-RM mode with the box unticked still gives true.
            behaviour.IsUnskippable = pizarroMode != DEPizarroMode.RMCutsceneMode || isUnskippable;

            return playable;
        }
    }
}
