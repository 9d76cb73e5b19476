/*
 * Asset data for one installer: title key, window closability, the flavor keys that set how many
 * loading steps run, actions tied to step indices, and the bar color settings LoadingSequence
 * uses.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using SODefinitions.Puzzle;

namespace Program.Installer {
    [CreateAssetMenu(fileName = "InstallerSO", menuName = "DEFile/InstallerSO", order = 1)]

    public class InstallerSO : SerializedScriptableObject {
        [SerializeField] public string installerTitleLocKey;
        [SerializeField] public Sprite installerLogo;
        [SerializeField] public bool useMultipleColors;
        [SerializeField] public bool canBeClosed;
        /// <summary>
        /// Each pair holds an action container and the zero-based step whose actions run when
        /// loading reaches it.
        /// </summary>
        [HeaderAttribute("Index is 0 based")]
        [SerializeField] public List<(ActionContainer, int)> SegmentIndexActions;
        [SerializeField] public List<string> installersLocKeys = new List<string>();
        /// <summary>
        /// Hex color for every bar when multi-color mode is off or the list is empty.
        /// </summary>
        [SerializeField] public string progressBarColor = "#CF03BC";
        [SerializeField] public List<Color> progressBarColors = new List<Color>() ;
    }
}
