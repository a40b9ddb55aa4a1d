/*
 * Shared state for the Nanoleaf editor: device data, selection, drawing scale, parent window and
 * current tool, plus the DataChanged and SelectionChanged callbacks that commands and tools raise.
 * Commands run against it through RunCommand, and the selection is kept as an index into
 * Data.Devices.
 */
using MahApps.Metro.Controls;
using Reactivo.Data.Devices.Nanoleaf;
using ValneVio.SystemUtils;
using System;

namespace Reactivo.GUI.Nanoleaf
{
	class NFContext
	{
		public Action DataChanged;
		public Action SelectionChanged;

		/// <summary>
		/// data part of canvas
		/// </summary>
		public Data Data { get; set; } = new Data();
		/// <summary>
		/// selection part of canvas
		/// </summary>
		public Selection Selection { get; set; } = new Selection();

		/// <summary>
		/// NF draw settings
		/// </summary>
		public NFDrawSettings DrawSettings { get; set; } = new NFDrawSettings();

		/// <summary>
		/// Parent form
		/// </summary>
		public MetroWindow ParentWindow { get; set; }


		internal NFTool CurrentTool { get; set; }

		public NFContext()
		{
		}

		/// <summary>
		/// Clears only DataChanged, Selection and ParentWindow; SelectionChanged and Data are left
		/// as they are.
		/// </summary>
		public void Close()
		{
			DataChanged = null;
			Selection = null;
			ParentWindow = null;
		}

		public void CallDataChanged()
		{
			DataChanged?.Invoke();
		}

		public void CallSelectionChanged()
		{
			SelectionChanged?.Invoke();
		}


		public void RunCommand(INFCommand cmd)
		{
			cmd.Execute(this);
		}

		public bool IsSelected(NanoleafDevice d)
		{
			if (!Data.Devices.Contains(d))
				return false;

			// Selection is by list index, so a device counts as selected only when its position
			// equals SelectedDeviceIndex; IndexOf uses the first equal entry.
			return Selection.SelectedDeviceIndex == Data.Devices.IndexOf(d);
		}

		public NanoleafDevice GetSelectedDevice()
		{
			// An index outside the device list gives null.
			if (Arrays.IsInArrayRange(Selection.SelectedDeviceIndex, Data.Devices))
			{
				return Data.Devices[Selection.SelectedDeviceIndex];
			}
			return null;
		}

	}
}
