/*
 * Completes the configured puzzle through the progress controller. It skips this when save data
 * already marks the puzzle as cleared, so running the action again does not complete the puzzle
 * twice.
 */
using Progress.Puzzles;
using UnityEngine;

namespace Progress.Actions
{
    public class DECompletePuzzleAction : DEAction
    {
        [SerializeField] private DEPuzzleId puzzleId;

        public DEActionId ActionId => DEActionId.CompletePuzzle;

        public System.Collections.IEnumerator Execute()
        {
            DEPuzzle puzzle = ProgressController.Instance.GetPuzzle(puzzleId);
            if (!SaveDataManager.Instance.IsPuzzleCleared(puzzleId))
            {
                // The second argument is true only when the puzzle has a parent puzzle id other
                // than None. The third argument is always true.
                yield return ProgressController.Instance.CompletePuzzle(puzzle, puzzle.ParentPuzzleId != DEParentPuzzleId.None, true);
            }
            yield return null;
        }

        public bool IsDebugIgnorable => false;
    }
}
