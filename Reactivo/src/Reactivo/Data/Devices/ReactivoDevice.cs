/*
 * Describes one controller output: a serial and output number, an RGBW flag, a display name and a
 * background curve whose strokes carry the LED layout. ConvertToFrame walks each stroke and
 * spreads each point's LED count evenly along the line to the next point. It builds one frame
 * curve per stroke, closed by a one-point segment at the stroke's last point. Clone, ToString and
 * the identifier string all read the same serialized fields.
 */
using Reactivo.Data.Frames;
using ValneVio.Mathematics;
using ValneVio.Xml;
using System.Linq;
using System.Text;
using System.Windows;

namespace Reactivo.Data.Devices
{
    /// <summary>
    /// Represents a Reactivo Device
    /// </summary>
    internal class ReactivoDevice
    {
        /// <summary>
        /// Clones the Device
        /// </summary>
        /// <returns></returns>
        public ReactivoDevice Clone()
        {
            ReactivoDevice cd = new ReactivoDevice();
            cd.CustomName = CustomName;
            // The curve is cloned so the copy's LED layout can be edited on its own. The other
            // fields are plain values.
            cd.BG = BG.Clone();
            cd.serial = serial;
            cd.output = output;
            cd.useRGBW = useRGBW;
            return cd;
        }

        /// <summary>
        /// Custom Name of the Device
        /// </summary>
        public string CustomName
        {
            get
            {
                return customName;
            }
            set
            {
                customName = value;
            }
        }

        /// <summary>
        /// SerialNumber - Output Number
        /// </summary>
        public string SerialOutputIdentifier
        {
            get
            {
                // Example: serial 12 on output 0 gives "12;0".
                return serial.ToString() + ";" + output.ToString();
            }
        }

        /// <summary>
        /// SerialNumber
        /// </summary>
        public int Serial
        {
            get
            {
                return serial;
            }
            set
            {
                serial = value;
            }
        }

        /// <summary>
        /// Output
        /// </summary>
        public int Output
        {
            get
            {
                return output;
            }
            set
            {
                output = value;
            }
        }

        /// <summary>
        /// BG of the Device
        /// </summary>
        public Curve BG
        {
            get
            {
                return bg;
            }
            set
            {
                bg = value;
            }
        }

        /// <summary>
        /// Number of LEDS of the Device
        /// </summary>
        public int NumberOfLEDs
        {
            get
            {
                // Counts the points held by the background curve through CountPoints.
                return bg.CountPoints();
            }
        }

        /// <summary>
        /// Should the Reactivo Device use RGBW?
        /// </summary>
        public bool UseRGBW
        {
            get
            {
                return useRGBW;
            }
            set
            {
                useRGBW = value;
            }
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(serial.ToString());
            // Output 0 is left out of the text. Example: serial 12, output 2, RGBW, 30 points
            // gives "12 (O: 2) (RGBW) (30)".
            if (output != 0)
            {
                sb.Append(" (O: " + output.ToString() + ")");
            }
            if (useRGBW)
            {
                sb.Append(" (RGBW)");
            }
            sb.Append(" (" + bg.CountPoints().ToString() + ")");
            return sb.ToString();
        }

        /// <summary>
        /// Converts a ReactivoDevice to a DeviceFrame
        /// </summary>
        /// <returns></returns>
        public DeviceFrame ConvertToFrame()
        {
            // The channel count is 4 when RGBW is on and 3 otherwise, and it sets
            // NumOfColorChannels on the frame.
            DeviceFrame df = new DeviceFrame(
                new DeviceIdentifier() { Serial = Serial, Output = Output, Type = DeviceIdentifier.DevType.Reactivo },
                (byte)(UseRGBW ? 4 : 3));

            // Each stroke becomes its own DFCurve with the stroke's assigned curve id.
            foreach (var seg in BG.GetStrokes())
            {
                DFCurve curve = new DFCurve(seg.GetOrAssignCurveId());
                // Each pair of consecutive points forms one segment, so a stroke with n points
                // yields n - 1 LED segments.
                for (int i = 0; i < seg.GetPoints().Count - 1; i++)
                {
                    var startPoint = seg[i];
                    var endPoint = seg[i + 1];

                    DFSegment dfSeg = new DFSegment();

                    for (int j = 0; j < startPoint.GetLedCount(); j++)
                    {
                        double ratio = 0;
                        // Ratios run from 0 up to just below 1, so the end point itself gets no
                        // LED and is left for the next segment to start from. Example: 4 LEDs sit
                        // at ratios 0, 0.25, 0.5 and 0.75.
                        ratio = (double)j / (double)(startPoint.GetLedCount());

                        Point pt2 = new Point(
                            MathUtils.LinearInterpolation(startPoint.GetMainX(), endPoint.GetMainX(), ratio),
                            MathUtils.LinearInterpolation(startPoint.GetMainY(), endPoint.GetMainY(), ratio)
                            );

                        dfSeg.Points.Add(
                            new FramePoint()
                            {
                                Pos = pt2,
                                PixelDiameter = startPoint.GetPixelDiameter(), //mm
                                Gradient = startPoint.GetGradient()
                            });
                    }

                    curve.Segments.Add(dfSeg);
                }

                // A stroke with points gets one extra segment holding only its last point's
                // position. An empty stroke still adds a curve, but one with no segments.
                if (seg.GetPoints().Count > 0)
                {
                    curve.Segments.Add(new DFSegment()); //necessary for device to know it's the end of the curve
                    curve.Segments.Last().Points.Add(
                        new FramePoint()
                        {
                            Pos = seg.GetPoints().Last().GetMainPoint() //Last BGPoint
                        });
                }
                df.Curves.Add(curve);
            }
            return df;
        }

        //Definition
        [XmlStclSerialized(SaveName = "Serial")]
        private int serial = 0;
        [XmlStclSerialized(SaveName = "Output")]
        private int output = 0;
        [XmlStclSerialized(SaveName = "UseRGBW")]
        private bool useRGBW = false;
        [XmlStclSerialized(SaveName = "BG")]
        private Curve bg = new Curve();
        /// <summary>
        /// "-" is shown as the name until one is set.
        /// </summary>
        [XmlStclSerialized(SaveName = "CustomName")]
        private string customName = "-";
    }
}
