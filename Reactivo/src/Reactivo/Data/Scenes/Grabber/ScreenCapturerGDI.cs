/*
 * Captures the primary screen with GDI+ into a bitmap that is reused between calls and passes its
 * locked pixels to a callback. When CustomBitmap is set, that bitmap is used instead and no screen
 * capture happens. ParseBitmapPixels is the step both paths share.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Reactivo.Data.Scenes.Grabber
{
	class ScreenCapturerGDI : IScreenCapturer
	{
		public Bitmap CustomBitmap { get; set; } = null;

		public bool Init()
		{
			return true;
		}

		Bitmap memBitmap;
		public bool MakeScreenshot(DParseBitmapFunc grabberFunc)
		{
			if (CustomBitmap == null)
			{
				Screen primaryScreen = null;
				foreach (Screen screen in Screen.AllScreens)
				{
					if (screen.Primary)
					{
						primaryScreen = screen;
						break;
					}
				}

				Rectangle sourceScreenBounds = primaryScreen.Bounds;
				if (memBitmap == null || sourceScreenBounds.Width != memBitmap.Width || sourceScreenBounds.Height != memBitmap.Height)
				{
					// The bitmap is reallocated only when the primary screen's size changes;
					// otherwise each call overwrites the same bitmap.
					memBitmap = new Bitmap(sourceScreenBounds.Width, sourceScreenBounds.Height);
				}
				using (Graphics g = Graphics.FromImage(memBitmap))
				{
					g.CopyFromScreen(sourceScreenBounds.X, sourceScreenBounds.Y, 0, 0, new System.Drawing.Size(sourceScreenBounds.Width, sourceScreenBounds.Height), CopyPixelOperation.SourceCopy);
				}
			}
			else
			{
				ParseBitmapPixels(grabberFunc, CustomBitmap);
				return true;
			}

			ParseBitmapPixels(grabberFunc, memBitmap);

			return true;
		}

		public static void ParseBitmapPixels(DParseBitmapFunc grabberFunc, Bitmap btmp)
		{
			// Locking as Format32bppArgb exposes four bytes per pixel, stored in memory in blue,
			// green, red, alpha order.
			var bitmapData = btmp.LockBits(new Rectangle(0, 0, btmp.Width, btmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

			grabberFunc(new GrabBitmapData { Data = bitmapData.Scan0, Width = bitmapData.Width, Height = bitmapData.Height, Stride = bitmapData.Stride });

			// The bits are unlocked once the callback returns, so the Data pointer must not be
			// kept beyond it.
			btmp.UnlockBits(bitmapData);
		}

		public void Close()
		{
		}
	}
}
