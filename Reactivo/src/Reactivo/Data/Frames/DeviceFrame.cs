using Reactivo.Data.Devices;
using ValneVio.Performance;
using System.Collections.Generic;

namespace Reactivo.Data.Frames
{
    /// <summary>
    /// A Device in a Frame
    /// </summary>
    public class DeviceFrame
    {
        /// <summary>
        /// Number of Color Channels (3=RGB, 4=RGBW)
        /// </summary>
        public byte NumOfColorChannels { get; private set; } = 3;

        /// <summary>
        /// Skips the last 2 uints for the Reactivo to not render it
        /// Obsolete
        /// </summary>
        public bool SkipLast2Channels { get; } = true;

        /// <summary>
        /// Curves of the Device
        /// </summary>
        public List<DFCurve> Curves
        {
            get
            {
                return curves;
            }
            set
            {
                curves = value;
            }
        }

        /// <summary>
        /// DeviceIdentifier of the Frame
        /// </summary>
        public DeviceIdentifier ID { get; private set; }

        /// <summary>
        /// All Points of the DeviceFrame
        /// </summary>
        public List<FramePoint> Points
        {
            // Builds a new flat list on every read, in curve, then segment, then point order; the
            // FramePoint objects are shared with the frame, not copied.
            get
            {
                List<FramePoint> pts = new List<FramePoint>();
                curves.ForEach(c =>
                {
                    c.Segments.ForEach(s =>
                    {
                        pts.AddRange(s.Points);
                    });
                });
                return pts;
            }
        }

        /// <summary>
        /// Makes the DeviceFrame Points Black
        /// </summary>
        internal void MakeBlack()
        {
            curves.ForEach(c =>
            {
                c.Segments.ForEach(s =>
                {
                    s.Points.ForEach(pt =>
                    {
                        // Each point gets a new black colour value.
                        pt.Color = new ColorRGBW(0, 0, 0);
                    });
                });
            });
        }

        /// <summary>
        /// Curves
        /// </summary>
        private List<DFCurve> curves = new List<DFCurve>();

        /// <summary>
        /// Defines the DeviceFrame
        /// </summary>
        /// <param name="id"></param>
        /// <param name="numOfChannels"></param>
        public DeviceFrame(DeviceIdentifier id, byte numOfChannels = 3)
        {
            ID = id;
            NumOfColorChannels = numOfChannels;
        }
    }
}
