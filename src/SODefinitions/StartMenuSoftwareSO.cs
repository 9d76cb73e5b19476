/*
 * A Start menu row that launches software; it adds the software type and whether its window opens
 * centered.
 */
using Program;
using UnityEngine;

namespace SODefinitions
{
    /// <summary>
    /// This asset is listed under a different Create menu path than the DEFile assets.
    /// </summary>
    [CreateAssetMenu(fileName = "StartMenuSoftwareSO", menuName = "DEStartMenu/StartMenuSoftwareSO", order = 1)]
    public class StartMenuSoftwareSO: StartMenuRowSO
    {
        [SerializeField] private DESoftwareType type;

        [SerializeField] private bool spawnCentered;

        public DESoftwareType Type { get => type; set => type = value; }
        public bool SpawnCentered { get => spawnCentered; set => spawnCentered = value; }
    }
}
