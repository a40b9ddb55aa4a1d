/*
 * Adapts DXCaptureThread to IScreenCapturer; MakeScreenshot reports true whatever GrabData does.
 */
namespace Reactivo.Data.Scenes.Grabber
{
	class ScreenCapturer3 : IScreenCapturer
	{
		DXCaptureThread dxThread = new DXCaptureThread();

		public bool Init()
		{
			return dxThread.Start();
		}

		public void Close()
		{
			dxThread.Close();
		}

		public bool MakeScreenshot(DParseBitmapFunc grabberFunc)
		{
			dxThread.GrabData(grabberFunc);

			return true;
		}
	}
}
