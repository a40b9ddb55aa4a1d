/*
 * Asks for a whole-number grid resolution in a dialog seeded with the current value, and applies
 * it to the edit state only when the dialog returns true.
 */
using ValneVio.WPF.GUI;

namespace Reactivo.GUI.Settings.Commands
{
    class SetGrid : ISettCommand
    {
        public SetGrid()
        {
        }

        public void Execute(SettContext context)
        {
            const bool yes = true;
            ValneVio.SystemUtils.EZLogger.LogFunctionNameInfo();
            // Grid side length range 1 to 16384, starting from the current value.
            var nw = new NumberWindow()
            {
                NumOfDecimalPlaces = 0,
                MinValue = 1,
                MaxValue = 16384,
                Value = context.BGContext.GetEditState().GetGridResolution(),
            };

            // ShowDialog returns a nullable bool, so both false and null leave the grid resolution
            // unchanged.
            if (nw.ShowDialog() != yes)
                return;

            context.BGContext.GetEditState().SetGridResolution((int)nw.Value);
        }
    }
}
