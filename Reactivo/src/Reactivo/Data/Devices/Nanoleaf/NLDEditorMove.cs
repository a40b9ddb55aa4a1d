/*
 * Implements IDeviceEditor with an empty constructor and a Draw that renders nothing.
 */
using System.Windows.Media;

namespace Reactivo.Data.Devices.Nanoleaf
{
    internal class NLDEditorMove : IDeviceEditor
    {
        public NLDEditorMove()
        {
        }

        public void Draw(DrawingContext dc)
        {
        }
    }
}
