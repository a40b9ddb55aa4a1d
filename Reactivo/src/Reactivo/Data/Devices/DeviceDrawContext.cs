/*
 * Carries the drawing target, pixel size and selection flag that device drawing code reads.
 * BackgroundPixelSize is the reciprocal of the primary screen's longer side, for example 1/1920 on
 * a 1920×1080 screen.
 */
using System.Windows.Media;
using System.Windows.Forms;

namespace Reactivo.Data.Devices
{
	public class DeviceDrawContext
	{
		public DeviceDrawContext()
		{

		}

		public double PixelSize
		{
			get;
			set;
		} = 1;

		public DrawingContext DrawContext
		{
			get;
			set;
		}

		public bool IsSelected
		{
			get;
			set;
		}

		/// <summary>
		/// Returns 1 when no screen reports itself as primary; otherwise it uses the larger of
		/// width and height, or the height when the two are equal.
		/// </summary>
		public double BackgroundPixelSize
		{
			get
			{
				Screen PrimaryScreen = null;
				foreach (Screen screen in Screen.AllScreens)
				{
					// Check if the screen is the primary screen.
					if (screen.Primary)
					{
						PrimaryScreen = screen;
						break;
					}
				}
				if (PrimaryScreen == null)
				{
					return 1;
				}
				else
				{
					var resolution = PrimaryScreen.Bounds;
					if (resolution.Width > resolution.Height)
					{
						return 1.0 / resolution.Width;
					}
					return 1f / resolution.Height;
				}
			}
		}
	}
}
