/*
 * A linear undo history in which nextStepPos marks the boundary between applied and undone steps.
 * Pop moves back one step for undo, Push moves forward one for redo, and AddStep discards every
 * step past the boundary before appending.
 */
using Reactivo.GUI.Settings.Undo;
using System.Collections.Generic;
using System.Linq;

namespace Reactivo.GUI.Settings
{
    class UndoStepHandler
    {
        private List<IUndoStep> undoSteps = new List<IUndoStep>();
        /// <summary>
        /// -1 until the first step is added; after that it is the index of the first step not
        /// applied, ranging from 0 to Count.
        /// </summary>
        private int nextStepPos = -1;

        public UndoStepHandler()
        {
        }

        public void AddStep(IUndoStep step)
        {
            // First add: the list is still empty, so the step goes to index 0 and the cursor to 1.
            if (nextStepPos < 0)
            {
                undoSteps.Add(step);
                nextStepPos = 1;
                return;
            }

            // Drops the redo tail. With 3 steps and the cursor at 1 after two undos, steps 1 and 2
            // are removed, the new step lands at index 1 and the cursor becomes 2.
            undoSteps.RemoveRange(nextStepPos, undoSteps.Count - nextStepPos);
            undoSteps.Add(step);
            nextStepPos = undoSteps.Count;
        }

        /// <summary>
        /// Returns the step to undo, or null when nothing is applied. For example, a cursor of 2
        /// returns undoSteps[1] and leaves the cursor at 1.
        /// </summary>
        public IUndoStep Pop()
        {
            if (nextStepPos <= 0)
                return null;

            return undoSteps[--nextStepPos];
        }

        public IUndoStep Push()
        {
            // Null when nothing is left to redo. In the initial -1 state the Count check catches
            // it, because the list is still empty.
            if (nextStepPos == undoSteps.Count || undoSteps.Count == 0)
                return null;

            return undoSteps[nextStepPos++];
        }

        /// <summary>
        /// Returns the newest step in the list regardless of the cursor, so after an undo it can be
        /// a step that is not currently applied.
        /// </summary>
        public IUndoStep GetLastUndoStepForUpdate()
        {
            if (undoSteps.Count == 0)
                return null;
            return undoSteps.Last();
        }
    }
}
