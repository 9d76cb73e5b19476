/*
 * Stores the data for an end-credits scroll: the ordered list of entries and the timing values
 * that drive it. All values are set in the inspector and are exposed only through read-only
 * getters, so runtime code can read this configuration but not change it through this type.
 */
using System.Collections.Generic;
using Cutscene.EndCredits;
using UnityEngine;

namespace SODefinitions
{
    [CreateAssetMenu(fileName = "CreditsSO", menuName = "DEFile/CreditsSO", order = 2)]
    public class CreditsSO : ScriptableObject
    {
        [Tooltip("All entries displayed top-to-bottom in the credits scroll.")]
        [SerializeField] private List<CreditsEntry> entries = new List<CreditsEntry>();

        [Header("Scroll Settings")]
        [Tooltip("Base pixels-per-second scroll speed.")]
        [SerializeField] private float baseScrollSpeed = 60f;

        [Tooltip("Multiplier applied when the fast-forward input is held.")]
        [SerializeField] private float fastForwardMultiplier = 4f;

        [Tooltip("Seconds to wait before scrolling begins.")]
        [SerializeField] private float initialDelay = 1f;

        [Tooltip("Seconds of pause at the very end before the scene transitions.")]
        [SerializeField] private float endDelay = 2f;
        
        /// <summary>
        /// The serialized list is returned through IReadOnlyList, so callers can index and count
        /// the entries but are not given Add or Remove.
        /// </summary>
        public IReadOnlyList<CreditsEntry> Entries => entries;
        /// <summary>
        /// This value is in pixels per second, so at the default of 60 the credits move 60 pixels
        /// each second.
        /// </summary>
        public float BaseScrollSpeed => baseScrollSpeed;
        public float FastForwardMultiplier => fastForwardMultiplier;
        public float InitialDelay => initialDelay;
        public float EndDelay => endDelay;
    }
}
