/*
 * Rebuilds the selection shapes from each device's BG in Devices order, so shape i belongs to
 * device i. It also stores a clone of the data as the undo baseline.
 */
using MahApps.Metro.Controls.Dialogs;
using ValneVio.SystemUtils;
using System.Linq;
using Reactivo.Data.Devices;

namespace Reactivo.GUI.Settings.Commands
{
    class Init : ISettCommand
    {
        public Init()
        {
        }

        public void Execute(SettContext context)
        {
            EZLogger.LogFunctionNameInfo();

            context.BGContext.SetShapes(context.CurrentData.Devices.Select(x => x.BG).ToList());
            context.CurrentDataUndoStep.OldData = context.CurrentData.Clone();
        }
    }
}
