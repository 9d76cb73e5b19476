/*
 * Swaps a first object for a second one behind a glitch effect, then keeps the second one
 * flickering. Initialize caches one property block for the first renderer and one per target
 * renderer, then restores the swapped state if it was saved. TransitionToObject saves that state,
 * shows a steady glitch on the first renderer, waits 0.8 s, swaps the objects and starts
 * GlitchLoop. GlitchLoop toggles the glitch float on every target renderer at random intervals.
 */
using System.Collections;
using System.Collections.Generic;
using Audio;
using Event.Tower;
using Progress.SaveData.Tower;
using UnityEngine;
using UnityEngine.Serialization;

namespace Program.Tower.Interactables.ChessRoom
{
    public class GlitchTransitionInteractableController : TowerInteractableController
    {
        [SerializeField] internal GameObject firstObjectReference;
        [SerializeField] internal GameObject secondObjectReference;
        [SerializeField] private Renderer firstObjectRenderer;
        [FormerlySerializedAs("firstObjectMaterial")] [SerializeField] private Material glitchyMaterial;
        [SerializeField] private List<Renderer> glitchTargetRenderers;

        private static readonly int GlitchIntermitence = Shader.PropertyToID("_Intermitent");
        private static readonly int Glitch = Shader.PropertyToID("_Glitch");

        private MaterialPropertyBlock propertyBlock;
        private List<MaterialPropertyBlock> glitchTargetPropertyBlocks;

        /// <summary>
        /// Appended to the interactable ID to form the saved state value; Initialize compares
        /// against the same concatenation, so both sides must stay in step.
        /// </summary>
        private const string transformStateSuffix = "_transformed";

        /// <summary>
        /// Timings in seconds: each cycle draws a glitch-on time between 0.05 and 0.25 and a
        /// glitch-off time between 0.08 and 0.6.
        /// </summary>
        private const float GlitchMinOnDuration = 0.05f;
        private const float GlitchMaxOnDuration = 0.25f;
        private const float GlitchMinOffDuration = 0.08f;
        private const float GlitchMaxOffDuration = 0.6f;

        public override void Initialize()
        {
            base.Initialize();
            propertyBlock = new MaterialPropertyBlock();
            // Reads the renderer's existing overrides into the block, so later SetPropertyBlock
            // calls keep them while changing only the glitch floats.
            firstObjectRenderer.GetPropertyBlock(propertyBlock);

            // Blocks are added in renderer order, so index i in both lists refers to the same
            // renderer.
            glitchTargetPropertyBlocks = new List<MaterialPropertyBlock>(glitchTargetRenderers.Count);
            foreach (var target in glitchTargetRenderers)
            {
                var glitchTargetPropertyBlock = new MaterialPropertyBlock();
                target.GetPropertyBlock(glitchTargetPropertyBlock);
                glitchTargetPropertyBlocks.Add(glitchTargetPropertyBlock);
            }

            // A saved transformed state restores the second object and its flicker without
            // replaying the transition sound or delay.
            if (TowerPersistenceRepository.Instance.GetInteractableState(towerInteractableSO.interactableID) ==
                towerInteractableSO.interactableID + transformStateSuffix)
            {
                firstObjectReference.SetActive(false);
                secondObjectReference.SetActive(true);
                StartCoroutine(GlitchLoop());
            }
        }

        internal IEnumerator TransitionToObject()
        {
            // Saved before the 0.8 s wait, so the state persists even if the coroutine stops
            // before the swap.
            TowerPersistenceRepository.Instance.SetInteractableState(towerInteractableSO.interactableID,
                towerInteractableSO.interactableID + transformStateSuffix);

            if (!Terminal.TerminalInputHijacker.IsF7Hijacked())
            {
                DETowerRoomEvent.Sender.SendUpdatedCurrentRoomCommands();
            }

            // Intermittence off and glitch fully on gives a steady glitch until the first object
            // is hidden.
            propertyBlock.SetFloat(GlitchIntermitence, 0);
            propertyBlock.SetFloat(Glitch, 1);
            firstObjectRenderer.SetPropertyBlock(propertyBlock);
            AudioController.PlayOneShot(FMODEvents.Instance.tower_interactable_glitch_transition, 0.1f);
            yield return new WaitForSeconds(0.8f);

            firstObjectReference.SetActive(false);
            secondObjectReference.SetActive(true);

            StartCoroutine(GlitchLoop());
        }

        private IEnumerator GlitchLoop()
        {
            while (true)
            {
                // For example, a 0.1 s on phase followed by a 0.5 s off phase gives one 0.6 s
                // cycle.
                SetGlitchOnAllTargets(1f);
                yield return new WaitForSeconds(UnityEngine.Random.Range(GlitchMinOnDuration, GlitchMaxOnDuration));

                SetGlitchOnAllTargets(0);
                yield return new WaitForSeconds(UnityEngine.Random.Range(GlitchMinOffDuration, GlitchMaxOffDuration));
            }
        }

        private void SetGlitchOnAllTargets(float value)
        {
            // Needs Initialize to have filled glitchTargetPropertyBlocks with one block per
            // renderer.
            for (var i = 0; i < glitchTargetRenderers.Count; i++)
            {
                glitchTargetPropertyBlocks[i].SetFloat(Glitch, value);
                glitchTargetRenderers[i].SetPropertyBlock(glitchTargetPropertyBlocks[i]);
            }
        }
    }
}
