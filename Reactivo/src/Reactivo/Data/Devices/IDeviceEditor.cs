/*
 * Contract for an editor that draws onto a WPF DrawingContext.
 */
using System.Windows.Media;

namespace Reactivo.Data.Devices
{
    interface IDeviceEditor
    {
        void Draw(DrawingContext dc);
    }
}
