/*
 * Holds the shared state of the settings editor: the tool context, the active tool, the overlay
 * scene and an undo history of device-data snapshots. Device data lives in the workspace's device
 * list. CurrentData reads that list, and assigning CurrentData copies clones into it and refreshes
 * the tool context's shapes. Tool-context events are relayed: clear requests go to
 * SelectionChanged and the overlay, refresh requests go to RedrawRequired, and status and title
 * changes go to the two undo methods.
 */
using System;
using System.Linq;
using ValneVio.SystemUtils;
using Reactivo.Data.Devices;
using MahApps.Metro.Controls;
using Reactivo.GUI.Settings.Undo;
using Shell;

namespace Reactivo.GUI.Settings
{
    class SettContext
    {
        public SettingsOverlayScene OverlayScene { get; } = new SettingsOverlayScene();
        /// <summary>
        /// The cast throws if the host window is not a MetroWindow.
        /// </summary>
        public MetroWindow ParentWindow { get { return (MetroWindow)BGContext.GetHostWindow(); } }
        public Action SelectionChanged;
        public Action RedrawRequired;
        public Action DataChanged;
        public SettData CurrentData
        {
            get
            {
                // The returned SettData refers to the workspace's own device list, so editing its
                // Devices changes the workspace directly; call Clone to get a snapshot.
                var wed = AppServices.GetWorkspace().GetElem<Reactivo.Data.WEDevices>();
                return new SettData() { Devices = wed.Devices };
            }
            set
            {
                var wed = AppServices.GetWorkspace().GetElem<Reactivo.Data.WEDevices>();
                wed.Devices.Clear();
                // Devices are cloned, so the workspace shares no device objects with the assigned
                // value. The BG shapes are then rebuilt from the new list.
                value.Devices.ForEach(d => wed.Devices.Add(d.Clone()));
                BGContext.SetShapes(CurrentData.Devices.Select(x => x.BG).ToList());
            }
        }

        internal ToolContext BGContext { get; private set; } = new ToolContext();

        internal ToolBase CurrentTool { get; set; }
        internal Undo.DataChanged CurrentDataUndoStep { get; set; }
        internal UndoStepHandler UndoStepHandler { get; set; } = new UndoStepHandler();

        public SettContext()
        {
            // The constructor reads CurrentData, so the workspace must be available whenever a
            // SettContext is created.
            CurrentTool = new CurveEditTool(BGContext);
            CurrentDataUndoStep = new Undo.DataChanged() { OldData = CurrentData.Clone() };

            BGContext.ClearRequested += OnBGContextSelectionChanged;
            BGContext.RefreshRequested += OnBGContextRedraw;
            BGContext.StatusChanged += StoreDataUndoStep;
            BGContext.TitleChanged += UpdateLastUndoStep;
        }

        public void RunCommand(ISettCommand cmd)
        {
            cmd.Execute(this);
        }

        public void InformAboutDataChanged()
        {
            DataChanged?.Invoke();
        }

        // This method is called after some operation
        // is performed. E.g. segment is created, point moves, etc...
        // --------------------------------------------------------------
        public void StoreDataUndoStep(string actionName)
        {
            EZLogger.Info("Saving user data. Created by: " + actionName);
            // CurrentDataUndoStep is a pending step whose OldData is the state after the last
            // stored step. For example, if pending Old=A and the data is now B, this stores the
            // step A→B and starts a new pending step with Old=B.
            var cur = CurrentDataUndoStep;
            CurrentDataUndoStep = new Undo.DataChanged() { OldData = CurrentData.Clone() };

            // An empty name leaves the step's identifier at its default.
            if(String.IsNullOrEmpty(actionName) == false)
                cur.Identifier = actionName;

            cur.NewData = CurrentData.Clone();
            UndoStepHandler.AddStep(cur);
        }

        /// <summary>
        /// Repeated calls with the same name as the last step merge into that step instead of
        /// adding a new one. The step's NewData becomes the current data, and the pending baseline
        /// moves to the current data as well.
        /// </summary>
        public void UpdateLastUndoStep(string actionName)
        {
            var curStep = UndoStepHandler.GetLastUndoStepForUpdate();
            if(curStep == null || curStep.Identifier != actionName)
            {
                StoreDataUndoStep(actionName);
                return;
            }

            // A last step of another type with a matching identifier is left as it is.
            if(!(curStep is Undo.DataChanged))
                return;

            (curStep as Undo.DataChanged).NewData = CurrentData.Clone();
            CurrentDataUndoStep.OldData = CurrentData.Clone();
        }
        // --------------------------------------------------------------

        public void Close()
        {
            // After Close, members that reach BGContext or CurrentTool cannot be used.
            BGContext.Reset();
            BGContext = null;
            CurrentTool = null;
        }

        public void AddTemporarySelection()
        {
            // Queues a white flash of the current selection on the overlay, which fades as it
            // ages.
            OverlayScene.AddTemporarySelection(new TemporarySelection()
            {
                Color = new ValneVio.Performance.ColorRGBW(255, 255, 255),
                Selection = BGContext.GetSelectionSet().Clone()
            });
        }

        // ----------------------------------------------------------------
        // BG context events
        // ----------------------------------------------------------------
        void OnBGContextSelectionChanged()
        {
            SelectionChanged?.Invoke();

            // Listeners run first; the overlay then receives a Clone of the tool context's
            // selection set.
            OverlayScene.Selection = BGContext.GetSelectionSet().Clone();
        }

        void OnBGContextRedraw()
        {
            RedrawRequired?.Invoke();
        }
    }
}
