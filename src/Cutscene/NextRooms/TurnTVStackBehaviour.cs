/*
 * On clip start, finds the first TVStackController among loaded objects and calls SetTVFeed with
 * the configured flag and true.
 */
using Program.NextRooms.InteractableObjects.VHSStore;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.NextRooms
{
    public class TurnTVStackBehaviour : PlayableBehaviour
    {
        public bool turnTVStack;
        
        public override void OnBehaviourPlay(Playable playable, FrameData info) => Object
            .FindFirstObjectByType<TVStackController>().SetTVFeed(turnTVStack, true);
    }
}
