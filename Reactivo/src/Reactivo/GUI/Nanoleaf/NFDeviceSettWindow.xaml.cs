/*
 * Lets the user edit one device's pixel diameter and gradient through two numeric editors. Each
 * change is written straight to Device and to the LedLine defaults, SomeValueChanged is raised,
 * and the gradient preview is redrawn. Device must be set before the window loads.
 */
using Reactivo.Data.Devices.Nanoleaf;
using ValneVio.WPF;
using System;
using System.Windows;

namespace Reactivo.GUI.Nanoleaf
{
	public partial class NFDeviceSettWindow : Window
	{
		public NanoleafDevice Device { get; set; }

		public Action<NFDeviceSettWindow> SomeValueChanged;

		public NFDeviceSettWindow()
		{
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.DisplayAtMousePosition(new Vector(10, 10));
			this.MoveWindowToVisibleArea();

			sePixelDiameter.Value = (float)Device.PixelDiameter;
			// The gradient is stored in 0..1 and shown in 1..100. For example, 0.5 is shown as
			// 50.5, and OnSEValueChanged maps 50.5 back to 0.5.
			seGradient.Value = (float)(Device.Gradient * 99 + 1);

			RedrawGradientImage();
		}

		private void OnSEValueChanged(object sender, EventArgs e)
		{
			// The diameter from the editor is truncated to an int.
			Device.PixelDiameter = (int)sePixelDiameter.Value;
			Device.Gradient = (seGradient.Value - 1) / 99;

			LedLine.SetDefaultPixelDiameter(Device.PixelDiameter);
			LedLine.SetDefaultGradient(Device.Gradient);
			SomeValueChanged?.Invoke(this);

			RedrawGradientImage();
		}

		private void BOK_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		private void IGradient_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			RedrawGradientImage();
		}


		private void RedrawGradientImage()
		{
			iGradient.Source = GradientBitmapGenerator.CreateGradientImage(Device.Gradient, (int)iGradient.Width, (int)iGradient.Height);
		}
	}
}
