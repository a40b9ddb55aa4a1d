/*
 * Connects the Nanoleaf editing view to one shared NFContext. The view model builds three drawing
 * tools and eight commands around that context, and each command hands a new command object to
 * Context.RunCommand. When the context reports a data change, the view model raises a change for
 * Devices, invokes RedrawRequired and then runs an UpdateDevicesInCore command. The host sets
 * Parent, RedrawRequired and SelectionChanged after construction and calls Close at the end, after
 * which Context is null.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Reactivo.Data.Devices.Nanoleaf;
using Reactivo.GUI.Nanoleaf;
using Reactivo.GUI.Nanoleaf.Commands;
using Reactivo.GUI.Nanoleaf.Tools;
using Reactivo.GUI.Preview;
using Reactivo.GUI.Settings;
using ValneVio.WPF.DXControls;
using WPFDrawing = System.Windows.Media;

namespace Reactivo.GUI.Nanoleaf
{
    class NanoleafViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        public NFContext Context
        {
            get;
            private set;
        } = new NFContext();

        public NanoleafViewModel()
        {
            // Hooked up first so that tool edits reported through Context.CallDataChanged reach
            // OnDataChanged.
            Context.DataChanged = OnDataChanged;
            // All three tools get the same context, so a selection or capture area changed by one
            // is seen by the others.
            this.Tools = new ObservableCollection<NFTool>() { new NFTSize(Context), new NFTRotate(Context), new NFTEnvelope(Context) };

            SearchDevices = new RelayCommand(c => Context.RunCommand(new Search()));
            ResetPosRotSize = new RelayCommand(c => Context.RunCommand(new ResetPosRotSize()));
            DisplayNFSettings = new RelayCommand(c => Context.RunCommand(new DisplayNFSettings()));
            OpenBackground = new RelayCommand(c => Context.RunCommand(new OpenBackground()));
            GrabBackground = new RelayCommand(c => Context.RunCommand(new NFGrabBackground()));
            SetBrightness = new RelayCommand(c => Context.RunCommand(new NFSetBrightness()));
            DeleteDevice = new RelayCommand(c => Context.RunCommand(new DeleteDevice()));
            RefreshLayout = new RelayCommand(c => Context.RunCommand(new RefreshLayout()));
            // Starts with the first tool, the sizing tool; going through the setter also stores it
            // in Context.CurrentTool.
            SelectedTool = Tools[0];
        }

        public MetroWindow Parent
        {
            get { return Context.ParentWindow; }
            set { Context.ParentWindow = value; }
        }

        public Action RedrawRequired { get; set; }

        public Action SelectionChanged
        {
            get => Context.SelectionChanged;
            set => Context.SelectionChanged = value;
        }

        public ICommand SearchDevices { get; private set; }
        public ICommand ResetPosRotSize { get; private set; }
        public ICommand DisplayNFSettings { get; private set; }
        public ICommand OpenBackground { get; private set; }
        public ICommand GrabBackground { get; private set; }
        public ICommand SetBrightness { get; private set; }
        public ICommand DeleteDevice { get; private set; }
        public ICommand RefreshLayout { get; private set; }

        public ObservableCollection<NFTool> Tools
        {
            get => tools;
            private set => tools = value;
        }

        /// <summary>
        /// The current tool is held by the context, not here; changing it notifies CaptureRectangle
        /// and requests a redraw.
        /// </summary>
        public NFTool SelectedTool
        {
            get => Context.CurrentTool;
            set
            {
                Context.CurrentTool = value;
                OnPropertyChange("CaptureRectangle");
                RedrawRequired?.Invoke();
            }
        }

        /// <summary>
        /// Builds a fresh collection from Context.Data.Devices on every read, so it is a snapshot:
        /// bindings only see new devices after the Devices change that OnDataChanged raises.
        /// </summary>
        public ObservableCollection<NanoleafDevice> Devices
        {
            get
            {
                var devices = new ObservableCollection<NanoleafDevice>();
                Context.Data.Devices.ForEach(d => devices.Add(d));
                return devices;
            }
        }

        public void Close()
        {
            Context.Close();
            // Once Context is null, any member that reads it, such as Devices or SelectedTool,
            // throws, so Close must be the last call.
            Context = null;
        }

        public void SelectDevices(int selectDevice)
        {
            Context.Selection.SelectDevices(selectDevice);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private ObservableCollection<NFTool> tools;

        private void OnDataChanged()
        {
            OnPropertyChange("Devices");
            OnRedrawRequired();
        }

        private void OnRedrawRequired()
        {
            RedrawRequired?.Invoke();
            // Runs after every data change, so each drag step that calls CallDataChanged also runs
            // an UpdateDevicesInCore command.
            Context.RunCommand(new UpdateDevicesInCore());
        }
    }

    /// <summary>
    /// Holds one selected device as an index into Context.Data.Devices; -1 means no device, both at
    /// the start and after Clear.
    /// </summary>
    class Selection
    {
        public int SelectedDeviceIndex { get; set; } = -1;

        public Selection()
        {
        }

        internal void SelectDevices(int selectDevice)
        {
            SelectedDeviceIndex = selectDevice;
        }

        public void Clear()
        {
            SelectedDeviceIndex = -1;
        }
    }
}
