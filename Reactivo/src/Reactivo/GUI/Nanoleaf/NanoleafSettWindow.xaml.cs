/*
 * Nanoleaf settings window bound to a NanoleafViewModel. On load it gives the drawing canvas the
 * view model's context, replaces all global hot keys with a single Ctrl+Shift+G grab key, and runs
 * the load command. The device list box and the view model keep each other's selection in step,
 * and the updating flag stops the list's own event from echoing back. On close it releases the hot
 * key, closes the view model and registers the scene hot keys again.
 */
using Reactivo.Data;
using Reactivo.Data.Devices.Nanoleaf;
using ValneVio.SystemUtils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Reactivo.GUI.Nanoleaf
{
	public partial class NanoleafSettWindow : ReactivoMetroWindow
	{
		/// <summary>
		/// The constructor replaces this with an instance whose Parent is this window.
		/// </summary>
		NanoleafViewModel nvm = new NanoleafViewModel();
		/// <summary>
		/// True while OnSelectionChanged sets list items, so LbDevices_SelectionChanged ignores
		/// those programmatic changes.
		/// </summary>
		bool updating;

		HotKey grabHotKey = new HotKey(Key.G, ModifierKeys.Control | ModifierKeys.Shift, true);

		public NanoleafSettWindow()
		{
			nvm = new NanoleafViewModel { Parent = this };

			InitializeComponent();

			LoadIcon("App.ico");

			DataContext = nvm;

			nvm.RedrawRequired += OnRedraw;
			nvm.SelectionChanged += OnSelectionChanged;
		}



		private void ReactivoMetroWindow_Loaded(object sender, RoutedEventArgs e)
		{
			drawCanvas.Canvas = new CanvasDevice3RD { Context = nvm.Context };

			grabHotKey.HotKeyPressed += GrabHotKey_HotKeyPressed;

			// All existing hot keys are removed first, so only the grab key is active while this
			// window is open; a failed registration is logged and loading continues.
			AppServices.GetHotKeyHost().RemoveAll();
			try
			{
				AppServices.GetHotKeyHost().AddHotKey(grabHotKey);
			}
			catch (Exception)
			{
				EZLogger.Error("Update failed to for added NanoleafHotkey");
			}

			nvm.Context.RunCommand(new Commands.OnSettWinLoaded());
		}

		private void MetroWindow_Closed(object sender, EventArgs e)
		{
			// The grab key is removed, then all other hot keys; SceneHotkeyRegistrar registers the
			// scene hot keys again once the view model is closed.
			AppServices.GetHotKeyHost().RemoveHotKey(grabHotKey);
			AppServices.GetHotKeyHost().RemoveAll();
			grabHotKey.HotKeyPressed -= GrabHotKey_HotKeyPressed;

			DataContext = null;
			nvm.Close();
			nvm = null;

			new SceneHotkeyRegistrar().Execute();
		}

		private void LbDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (updating)
				return;

			nvm.SelectDevices(lbDevices.SelectedIndex);
			drawCanvas.Redraw();
		}

		private void bOK_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		void OnSelectionChanged()
		{
			updating = true;

			int selIndex = nvm.Context.Selection.SelectedDeviceIndex;

			// Items without a generated container return null and are skipped; every other item is
			// selected exactly when its index equals the context's selected index.
			for (int i = 0; i < lbDevices.Items.Count; ++i)
			{
				var item = lbDevices.Items[i];
				ListBoxItem lbi = (ListBoxItem)lbDevices.ItemContainerGenerator.ContainerFromItem(item);
				if (lbi != null)
				{
					lbi.IsSelected = selIndex == i;
				}
			}

			updating = false;

			drawCanvas.Redraw();
		}

		private void GrabHotKey_HotKeyPressed(object sender, HotKeyEventArgs e)
		{
			nvm.GrabBackground.Execute(null);
		}

		private void OnRedraw()
		{
			drawCanvas.Redraw();
		}
	}
}
