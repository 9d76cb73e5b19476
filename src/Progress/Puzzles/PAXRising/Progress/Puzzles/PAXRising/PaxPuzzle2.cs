/*
 * Showcase puzzle whose one override names the showcase demo user; all other behavior is inherited
 * from DEPuzzle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Progress.Puzzles.PAXRising.Progress.Puzzles.PAXRising
{
    [CreateAssetMenu(fileName = "PaxPuzzle2", menuName = "DEPuzzle/Showcase/PaxPuzzle2")]
    public class PaxPuzzle2 : DEPuzzle
    {
        public override List<DEUser> User => new List<DEUser> { DEUser.ShowcaseDemoUser };
    }
}
