/*
 * Command object that carries which editing tool to select: adding, editing points or editing
 * curves.
 */
using System.Windows;
using ValneVio.Performance;
using ValneVio.WPF;

namespace Reactivo.GUI.Settings.GUICommands
{
    class SelectTool : CommandBase
    {
        public enum Tool
        {
            Add,
            EditPoints,
            EditCurves,
        }

        public Tool ToolToSet { get; set; }

        public override void Execute()
        {
        }
    }
}
