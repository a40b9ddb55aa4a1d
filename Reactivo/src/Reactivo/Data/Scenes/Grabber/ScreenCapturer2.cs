/*
 * Captures a monitor's image through DXGI desktop duplication and hands the raw pixels to a
 * callback. All capture objects sit in static fields, so every instance shares one adapter,
 * device, duplication and staging texture. InitializeStaticVariables builds that chain and
 * rebuilds it only when forced or when the requested display or adapter index differs from the
 * stored pair. MakeScreenshot copies the newest frame into the staging texture and maps it for the
 * callback. DisposeVariables releases everything and sets the stored indices to -1, which forces
 * the next call to rebuild.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System.Drawing;

namespace Reactivo.Data.Scenes.Grabber
{
	class ScreenCapturer2 : IScreenCapturer
	{
		// default for the one monitor single gpu
		static Factory1 factory1;
		static Adapter1 adapter1;
		static SharpDX.Direct3D11.Device device;
		static Output output;
		static Output1 output1;
		static int width;
		static int height;
		static System.Drawing.Rectangle bounds;
		static Texture2DDescription texture2DDescription;
		static Texture2D texture2D; //texture2D used to copy the frame
		static OutputDuplication outputDuplication;
		static Bitmap screenBitmap;

		/// <summary>
		/// Forces a full build for display 0 on adapter 0. Call it before MakeScreenshot: the
		/// stored indices start at 0, so a first call with the default indices finds them equal and
		/// skips setup.
		/// </summary>
		public bool Init()
		{
			return InitializeStaticVariables(0, 0, true);
		}

		public bool MakeScreenshot(DParseBitmapFunc grabberFunc)
		{
			return MakeScreenshot(grabberFunc, 0, 0, 60000);
		}

		public void Close()
		{
			DisposeVariables();
		}

		/// <summary>
		/// Display and adapter indices of the chain that is currently built; DisposeVariables sets
		/// both to -1 so that no requested index matches.
		/// </summary>
		static int makeScreenshot_LastDisplayIndexValue = 0;
		static int makeScreenshot_LastAdapterIndexValue = 0;
		public ScreenCapturer2()
		{
		}

		/// <summary>
		/// Returns false when setup or duplication fails, and true otherwise, including when a
		/// timeout reuses the previous frame. The pointer given to grabberFunc is valid only while
		/// the callback runs, because the texture is unmapped right after it.
		/// </summary>
		public static bool MakeScreenshot(DParseBitmapFunc grabberFunc, int displayIndex = 0, int adapterIndex = 0, int maxTimeout = 60000)
		{
			// makes static variables
			if (!InitializeStaticVariables(displayIndex, adapterIndex))
				return false;

			// A zero-sized output counts as success but never invokes the callback.
			if (width == 0 || height == 0)
				return true;

			try
			{
				//try to get duplicated frame within given time 
				outputDuplication.AcquireNextFrame(maxTimeout, out OutputDuplicateFrameInformation duplicateFrameInformation, out SharpDX.DXGI.Resource screenResource);

				// The staging texture was sized from the same output bounds, which CopyResource
				// needs in order to copy the frame whole.
				using (var tempTexture = screenResource.QueryInterface<Texture2D>())
					device.ImmediateContext.CopyResource(tempTexture, texture2D);

				screenResource.Dispose();

				// Release frame
				outputDuplication.ReleaseFrame();
			}
			catch (SharpDXException ex)
			{
				// A timeout means no new frame, so the last copied frame in the staging texture is
				// reused. Any other duplication error tears everything down and resets the stored
				// indices to -1, so the next call rebuilds from scratch.
				if (ex.ResultCode.Code != SharpDX.DXGI.ResultCode.WaitTimeout.Result.Code)
				{
					DisposeVariables();

					return false;
				}
			}

			if (device == null)
				return false;

			if (device.ImmediateContext == null)
				return false;
			
			if(texture2D == null)
				return false;

			var mapSrc = device.ImmediateContext.MapSubresource(texture2D, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None);
			// RowPitch can be larger than width * 4 bytes, so consumers must step from row to row
			// by Stride, not by width.
			grabberFunc.Invoke(new GrabBitmapData{Data = mapSrc.DataPointer, Width = width, Height = height, Stride = mapSrc.RowPitch});
			device.ImmediateContext.UnmapSubresource(texture2D, 0);
			return true;
		}

		/// <summary>
		/// When forced or when either index changed, the chain is rebuilt; otherwise the existing
		/// objects are kept and the method returns true. If any SharpDXException occurs during
		/// setup, the partial chain is disposed and false is returned with the indices left at -1.
		/// The indices are stored only after a complete build, so a failed attempt is retried on
		/// the next call.
		/// </summary>
		static bool InitializeStaticVariables(int displayIndex, int adapterIndex, bool forcedInitialization = false)
		{
			var isDisplayIndexSame = makeScreenshot_LastDisplayIndexValue == displayIndex;
			var isAdapterIndexSame = makeScreenshot_LastAdapterIndexValue == adapterIndex;
			if (!isDisplayIndexSame || !isAdapterIndexSame || forcedInitialization)
			{
				// dispose old
				DisposeVariables();

				try
				{
					// Init DX

					// DXGI Factory
					factory1 = new Factory1();
					// D Adapter
					adapter1 = factory1.GetAdapter1(adapterIndex);

					// D3D DEVICE
					device = new SharpDX.Direct3D11.Device(adapter1);

					// Get DXGI output
					output = adapter1.GetOutput(displayIndex);
					output1 = output.QueryInterface<Output1>();

					// Size comes from the output's desktop rectangle. For an output spanning Left
					// 1920 to Right 3840, width is 1920.
					width = output1.Description.DesktopBounds.Right - output1.Description.DesktopBounds.Left;
					height = output1.Description.DesktopBounds.Bottom - output1.Description.DesktopBounds.Top;
					bounds = new System.Drawing.Rectangle(System.Drawing.Point.Empty, new System.Drawing.Size(width, height));

					// Create texture
					texture2DDescription = new Texture2DDescription()
					{
						CpuAccessFlags = CpuAccessFlags.Read,
						BindFlags = BindFlags.None,
						Format = Format.B8G8R8A8_UNorm,
						Width = width,
						Height = height,
						OptionFlags = ResourceOptionFlags.None,
						MipLevels = 1,
						ArraySize = 1,
						SampleDescription = { Count = 1, Quality = 0 },
						Usage = ResourceUsage.Staging
					};
					// Staging usage with CPU read access lets MapSubresource read each copied
					// frame back on the CPU.
					texture2D = new Texture2D(device, texture2DDescription);

					// Duplicate the output
					outputDuplication = output1.DuplicateOutput(device);

					// runs this to make it able to grab
					outputDuplication.AcquireNextFrame(1000*60, out OutputDuplicateFrameInformation _, out SharpDX.DXGI.Resource firstResource);
					// If no frame arrives within 60 seconds, this call throws and the catch below
					// treats the whole setup as failed.
					firstResource.Dispose();
					outputDuplication.ReleaseFrame();
				}
				catch (SharpDXException e)
				{
					ValneVio.SystemUtils.EZLogger.Error("Scene grabber attempt to capture monitor failed");
					ValneVio.SystemUtils.EZLogger.Error(e.ToString());
					DisposeVariables();

					return false;
				}

				makeScreenshot_LastAdapterIndexValue = adapterIndex;
				makeScreenshot_LastDisplayIndexValue = displayIndex;

				ValneVio.SystemUtils.EZLogger.Info("Capturing monitor " + width + "x" + height);
			}

			return true;
		}

		public static void DisposeVariables()
		{
			screenBitmap?.Dispose();
			outputDuplication?.Dispose();
			texture2D?.Dispose();
			output1?.Dispose();
			output?.Dispose();
			device?.Dispose();
			adapter1?.Dispose();
			factory1?.Dispose();

			makeScreenshot_LastAdapterIndexValue = -1;
			makeScreenshot_LastDisplayIndexValue = -1;
		}
	}
}
