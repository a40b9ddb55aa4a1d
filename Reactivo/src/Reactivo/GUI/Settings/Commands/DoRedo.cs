/*
 * Reapplies the next redo step from the undo handler, then pushes the devices to the workspace.
 * The resulting data is recorded as the new undo baseline.
 */
using Reactivo.GUI.Settings.Undo;
using ValneVio.SystemUtils;

namespace Reactivo.GUI.Settings.Commands
{
    class DoRedo : ISettCommand
    {
        public DoRedo()
        {
        }

        public void Execute(SettContext context)
        {
            EZLogger.LogFunctionNameInfo();

            IUndoStep step = context.UndoStepHandler.Push();
            if (step == null)
                return;

            EZLogger.Info("Redo step: " + step.Identifier);


            step.ApplyRedo(context);

            context.RunCommand(new UpdateWEDevices());
            context.InformAboutDataChanged();
            // Cloned after the redo is applied, so the next recorded change starts from the redone
            // state.
            context.CurrentDataUndoStep.OldData = context.CurrentData.Clone();
        }
    }
}
