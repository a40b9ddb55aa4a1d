/*
 * A universe selection with a colour, defaulting to ColorRGBW(255, 255, 255), that reports expiry
 * once the time measured by its MeasureDuration exceeds ExpirationTime, which defaults to 1000.
 */
using Reactivo.Data;
using Reactivo.Data.Devices;
using Reactivo.Data.Scenes.GUI;
using ValneVio.Performance;
using ValneVio.SystemUtils;
using StclSharpDX.Common;
using System.Windows;

namespace Reactivo.GUI.Settings
{
    class TemporarySelection
    {
        public UniverseList Selection { get; set; }
        public long ExpirationTime { get; set; } = 1000;
        public ColorRGBW Color { get; set; } = new ColorRGBW(255, 255, 255);

        private MeasureDuration lifeDuration = new MeasureDuration(true);

        public TemporarySelection()
        {
        }

        /// <summary>
        /// Strictly greater, so at exactly 1000 the selection is not yet expired.
        /// </summary>
        public bool IsExpired => LifetimeDuration > ExpirationTime;

        public long LifetimeDuration => lifeDuration.MeasuredTime;
    }
}
