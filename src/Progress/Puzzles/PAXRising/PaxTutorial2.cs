/*
 * Showcase puzzle that only limits itself to the showcase demo user; everything else is inherited
 * from DEPuzzle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Progress.Puzzles.PAXRising
{
    [CreateAssetMenu(fileName = "PaxTutorial2", menuName = "DEPuzzle/Showcase/PaxTutorial2")]
    public class PaxTutorial2 : DEPuzzle
    {
        public override List<DEUser> User => new List<DEUser> { DEUser.ShowcaseDemoUser };
    }
}
