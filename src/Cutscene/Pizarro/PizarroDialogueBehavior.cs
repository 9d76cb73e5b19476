/*
 * On clip start, turns the configured spawn type into a screen position and sends the Pizarro
 * cutscene message event with that position, the dialogue id, spawning type, animation, mode and
 * skip setting.
 */
using Event;
using Program;
using UnityEngine;
using UnityEngine.Playables;
using Windows;

namespace Cutscene.Pizarro {
    public class PizarroDialogueBehavior : PlayableBehaviour {
        public DEPizarroAnimation Animation;
        public string DialogueId;
        public bool IsUnskippable;
        public DEPizarroMode PizarroMode;
        public float ScreenPositionX;
        public float ScreenPositionY;
        public WindowSpawningType WindowSpawningType;
        public PizarroDialogueAsset.PizarroSpawnType SpawnType;

        public override void OnBehaviourPlay(Playable playable, FrameData info) {
            var finalScreenPosition = Vector2.zero;

            // Default, any unlisted value and CenteredOnMouse all use
            // WindowPositionConstants.PizarroDefaultPos. Only Custom takes the raw X and Y passed
            // from the asset.
            switch (SpawnType) {
                case PizarroDialogueAsset.PizarroSpawnType.Default:
                default:
                    finalScreenPosition = WindowPositionConstants.PizarroDefaultPos;
                    break;
                case PizarroDialogueAsset.PizarroSpawnType.CenteredOnMouse:
                    finalScreenPosition = WindowPositionConstants.PizarroDefaultPos;
                    break;
                case PizarroDialogueAsset.PizarroSpawnType.Custom:
                    finalScreenPosition.x = ScreenPositionX;
                    finalScreenPosition.y = ScreenPositionY;
                    break;
            }

            DEPizarroEvent.Sender.SendCutsceneMessageEvent(DialogueId, WindowSpawningType,
                finalScreenPosition, Animation, PizarroMode,
                IsUnskippable, false, false);
        }
    }
}
