/*
 * Reverts the latest undo step from the undo handler, then pushes the devices to the workspace.
 * The resulting data is recorded as the new undo baseline.
 */
using Reactivo.GUI.Settings.Undo;
using ValneVio.SystemUtils;

namespace Reactivo.GUI.Settings.Commands
{
    class DoUndo : ISettCommand
    {
        public DoUndo()
        {
        }

        public void Execute(SettContext context)
        {
            EZLogger.LogFunctionNameInfo();

            IUndoStep step = context.UndoStepHandler.Pop();
            if (step == null)
                return;

            EZLogger.Info("Undo step: " + step.Identifier);


            step.ApplyUndo(context);

            context.RunCommand(new UpdateWEDevices());
            context.InformAboutDataChanged();
            // Cloned after the undo is applied, so the next recorded change starts from the
            // reverted state.
            context.CurrentDataUndoStep.OldData = context.CurrentData.Clone();
        }
    }
}
