/*
 * Deletes every device whose index appears among the selected universes. It then clears the
 * selection and refreshes the workspace devices and the shapes.
 */
using System.Collections.Generic;
using ValneVio;
using ValneVio.SystemUtils;
using Reactivo.Data.Devices;

namespace Reactivo.GUI.Settings.Commands
{
    class DeleteDevice : ISettCommand
    {
        public DeleteDevice()
        {
        }

        public void Execute(SettContext context)
        {
            EZLogger.LogFunctionNameInfo();
            // Devices are collected first and removed afterwards, because removing them by index
            // inside the loop would shift the later indices.
            var toDel = new List<ReactivoDevice>();

            for (int curSel = 0; curSel < context.BGContext.GetSelectionSet().GetUniverses().Count; curSel++)
            {

                int i = context.BGContext.GetSelectionSet().GetUniverses()[curSel].GetUniverse();

                // Universe numbers serve as device indices; out-of-range numbers are skipped.
                if (Arrays.IsInArrayRange(i, context.CurrentData.Devices))
                {

                    var nd = context.CurrentData.Devices[i];
                    toDel.Add(nd);
                }
            }

            foreach (var nd in toDel)
            {
                context.CurrentData.Devices.Remove(nd);
            }
            // The selection refers to the old indices, so it is cleared before Init rebuilds the
            // shapes.
            context.BGContext.GetSelectionSet().ClearUniverses();

            context.RunCommand(new UpdateWEDevices());
            context.RunCommand(new Init());
            context.InformAboutDataChanged();
        }
    }
}
