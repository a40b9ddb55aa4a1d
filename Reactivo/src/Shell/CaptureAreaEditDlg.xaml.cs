using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Reactivo.Data.Devices;
using Reactivo.GUI;
using ValneVio.WPF;
using ValneVio.WPF.GUI;

namespace Shell
{
	/// <summary>
	/// Interaction logic for the LED line defaults dialog
	/// </summary>
	public sealed partial class LedLineDefaultsDlg : Window
	{
		#region Data members & Properties
		/// <summary>
		/// Mimimum value used for the first selector
		/// </summary>
		public int MinimumValue = 1;
		/// <summary>
		/// Backing values for the three selectors; the dialog keeps them and also pushes them into
		/// the LedLine defaults.
		/// </summary>
		int _firstValue;
		int _secondValue;
		float _scale = 1;

		public System.Action<LedLineDefaultsDlg> ApplyCallback;
		#endregion

		#region Constructor-Destructor
		/// <summary>
		/// Dialog constructor
		/// </summary>
		public LedLineDefaultsDlg()
		{
			InitializeComponent();
			PreviewKeyDown += OnPreviewKeyDown;
		}
		#endregion

		#region Auxiliary accessors

		/// <summary>
		/// Gets the first value
		/// </summary>
		public int GetFirstValue()
		{
			return _firstValue;
		}

		/// <summary>
		/// Sets the first value
		/// </summary>
		public void SetFirstValue(int value)
		{
			_firstValue = value;
		}

		/// <summary>
		/// Gets the second value
		/// </summary>
		public int GetSecondValue()
		{
			return _secondValue;
		}

		/// <summary>
		/// Sets the second value
		/// </summary>
		public void SetSecondValue(int value)
		{
			_secondValue = value;
		}

		/// <summary>
		/// Gets the gradient scale
		/// </summary>
		public float GetScale()
		{
			return _scale;
		}

		/// <summary>
		/// Sets the gradient scale
		/// </summary>
		public void SetScale(float value)
		{
			_scale = value;
		}
		#endregion

		#region Window events

		/// <summary>
		/// EventHandler for the window loaded event. It stablishes a minimum value for the
		/// first selector, it also stablishes the window position and initializes the controls
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			//Stablish the window position near the mouse cursor
			this.DisplayAtMousePosition((Vector?)new Vector(10, 10));

			// Runs after positioning at the cursor so a window placed near a screen edge is pulled
			// back onscreen.
			this.MoveWindowToVisibleArea();

			// The minimum is set before the value so the first selector never starts below
			// MinimumValue.
			FirstScroll.MinValue = MinimumValue;

			//Initialize the control values with the local values
			FirstScroll.Value = GetFirstValue();
			SecondScroll.Value = GetSecondValue();
			// Maps a scale in 0..1 onto the selector range 1..100, for example 0.5 becomes 50.5.
			ScaleScroll.Value = 99 * GetScale() + 1;

			//Update the selector image component for this gradient
			UpdateGradientImage();
		}

		/// <summary>
		/// EventHandler for the value change of any selector. The values are stored as the
		/// LED line defaults and the callback, if any, is invoked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnValueChanged(object sender, EventArgs e)
		{
			// Any selector change reads all three back, so the stored values always match the
			// controls together.
			SetFirstValue((int)FirstScroll.Value);
			SetSecondValue((int)SecondScroll.Value);
			// Inverse of the mapping in OnLoaded: selector 100 gives 1, selector 1 gives 0.
			SetScale((ScaleScroll.Value - 1) / 99f);
			// Every change is written straight into the static LedLine defaults, with no wait for
			// Close.
			LedLine.SetDefaultLedCount(GetFirstValue());
			LedLine.SetDefaultPixelDiameter(GetSecondValue());
			LedLine.SetDefaultGradient(GetScale());

			// The callback is optional and receives the dialog so the caller can read the new
			// values.
			ApplyCallback?.Invoke(this);
			UpdateGradientImage();
		}

		/// <summary>
		/// Eventhandler for the close button. Here we use the DialogResult to indicate that the operation finished
		/// and the alternative form of closing the window calling a parameterless Close method
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnClose(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		/// <summary>
		/// Eventhandler for keydown in the window. If there's a escape key press, we close the window
		/// to support the common escape for exit behaviour in windows
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				// Escape ends the dialog with the same true result as the Close button.
				DialogResult = true;
				Close();
			}
		}
		#endregion

		#region Auxiliary methods

		/// <summary>
		/// Updates the gradient image
		/// </summary>
		private void UpdateGradientImage()
		{
			GradientImage.Source = GradientBitmapGenerator.CreateGradientImage(GetScale(), (int)GradientImage.Width, (int)GradientImage.Height * 1);
		}

		#endregion
	}
}
