/*
 * Pushes Step onto the context's undo handler. A null Step is logged and then ignored.
 */
using Reactivo.GUI.Settings.Undo;
using ValneVio.SystemUtils;

namespace Reactivo.GUI.Settings.Commands
{
    class AddUndoStep : ISettCommand
    {
        private IUndoStep step;

        public AddUndoStep()
        {
        }

        public IUndoStep Step { get => step; set => step = value; }

        public void Execute(SettContext context)
        {
            EZLogger.LogFunctionNameInfo();
            // The ?. lets this log line run before the null check below.
            EZLogger.Info("Adding undo step: " + step?.Identifier);

            if (step == null)
                return;
            context.UndoStepHandler.AddStep(step);
        }
    }
}
