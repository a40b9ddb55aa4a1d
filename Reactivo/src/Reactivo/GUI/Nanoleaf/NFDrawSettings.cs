/*
 * Converts between device units and screen units with one scale factor: FromDevice multiplies by
 * PixelSize and ToDevice divides by it. With PixelSize 2, a device length of 5 becomes 10. The
 * Point overloads apply the same factor to both axes.
 */
using System.Windows;

namespace Reactivo.GUI.Nanoleaf
{
	class NFDrawSettings : ValneVio.Editor.DrawSettings
	{
		double pixelSize = 1;

		public NFDrawSettings()
		{
		}

		public override double PixelSize { get => pixelSize; set => pixelSize = value; }

		public override double FromDevice(double x)
		{
			return x * PixelSize;
		}

		public override double ToDevice(double x)
		{
			return x / PixelSize;
		}

		public Point ToDevice(Point point)
		{
			return new Point(ToDevice(point.X), ToDevice(point.Y));
		}

		public Point FromDevice(Point point)
		{
			return new Point(FromDevice(point.X), FromDevice(point.Y));
		}
	}
}
