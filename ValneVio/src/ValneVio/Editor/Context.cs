namespace ValneVio.Editor
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Editor context
    /// TContext - type of context itself
    /// TEditor - type of editor itself
    /// TSelection - type of selection
    /// TTool - type of tool
    /// TSubTool - type of subtool
    /// </summary>
    public abstract class Context <TContext, TEditor, TSelection, TTool, TSubTool>
        where TContext : Context <TContext, TEditor, TSelection, TTool, TSubTool>
        where TEditor : Editor <TContext, TEditor, TSelection, TTool, TSubTool>
        where TSelection : Selection <TContext, TEditor, TSelection, TTool, TSubTool>
        where TTool : Tool <TContext, TEditor, TSelection,TTool, TSubTool>
        where TSubTool : SubTool <TContext, TEditor, TSelection, TTool, TSubTool>
    {
        /// <summary>
        /// Selection
        /// </summary>
        protected TSelection selection;

        /// <summary>
        /// Get Selection
        /// </summary>
        public TSelection Selection
        {
            get
            {
                return this.selection;
            }
        }

        /// <summary>
        /// Something has been changed in context or one of the editors.
        /// </summary>
        private bool somethingHasBeenChanged = false;

        /// <summary>
        /// Something has been changed in context or one of the editors.
        /// </summary>
        public bool SomethingHasBeenChanged
        {
            get
            {
                return this.somethingHasBeenChanged;
            }
        }

        /// <summary>
        /// List of editors
        /// </summary>
        private List<TEditor> editors = new List<TEditor>();

        /// <summary>
        /// List of observers
        /// </summary>
        private List<IObserver<TContext, TEditor, TSelection, TTool, TSubTool>> observers = new List<IObserver<TContext, TEditor, TSelection, TTool, TSubTool>>();

        /// <summary>
        /// Get observers
        /// </summary>
        public List<IObserver<TContext, TEditor, TSelection, TTool, TSubTool>> Observers
        {
            get
            {
                return this.observers;
            }
        }

        /// <summary>
        /// List of triggered editors (protect from endless loop)
        /// </summary>
        private List<PendingNotification> dataChangedTriggeredEditors = new List<PendingNotification>();

        /// <summary>
        /// List of triggered editors (protect from endless loop)
        /// </summary>
        private List<PendingNotification> selectionChangedTriggeredEditors = new List<PendingNotification>();

        /// <summary>
        /// Types of objects changed order
        /// </summary>
        private Type[] objectTypes;

        /// <summary>
        /// Data changed process - flag for lock process
        /// </summary>
        private DataChangedProcess dataChangedProcess = DataChangedProcess.Idle;

        /// <summary>
        /// Data changed process - object which has been changed during lock (only object with highest order)
        /// </summary>
        private object dataChangedProccessObject = null;

        /// <summary>
        /// Selection changed process - flag for lock process
        /// </summary>
        private SelectionChangedProcess selectionChangedProcess = SelectionChangedProcess.Idle;

        /// <summary>
        /// Selection changed process - object which has been changed during lock (only object with highest order)
        /// </summary>
        private object selectionChangedProcessObject = null;

        /// <summary>
        /// Context constructor
        /// </summary>
        /// <param name="objectTypes"></param>
        public Context(
            Type[] objectTypes)
        {
            this.objectTypes = objectTypes;
        }

        /// <summary>
        /// Attach observer
        /// </summary>
        /// <param name="observer"></param>
        public virtual void Attach(
            IObserver<TContext, TEditor, TSelection, TTool, TSubTool> observer)
        {
            if (this.observers.Contains(observer))
                return;

            this.observers.Add(observer);
        }

        /// <summary>
        /// Detach observer
        /// </summary>
        /// <param name="observer"></param>
        public virtual void Detach(
            IObserver<TContext, TEditor, TSelection, TTool, TSubTool> observer)
        {
            // An observer stays registered with the context while any editor still lists it.
            // Editor.Detach removes it from its own list before calling here, so the last editor
            // to detach it also removes it from the context.
            if (!this.observers.Contains(observer))
                return;

            bool found = false;
            foreach (var editor in this.editors)
            {
                if (editor.Observers.Contains(observer))
                {
                    found = true;
                    break;
                }
            }

            if (found)
                return;

            this.observers.Remove(observer);
        }

        /// <summary>
        /// Data changed
        /// </summary>
        /// <param name="object_"></param>
        public virtual void DataChanged(
            object object_)
        {
            // Calls made while idle lock the process and re-enter, so the recursive call takes the
            // Locked branch and caches the object; the unlock then delivers it once.
            if (this.dataChangedProcess == DataChangedProcess.Idle)
            {
                // Lock process
                LockDataChangedProccess();

                // Invoke
                this.DataChanged(object_);

                // Unlock
                UnlockDataChangedProccess();
            }
            else if (this.dataChangedProcess == DataChangedProcess.Locked)
            {
                // Cache object
                if (GetObjectOrder(this.dataChangedProccessObject) < GetObjectOrder(object_))
                    this.dataChangedProccessObject = object_;
            }
            else if (this.dataChangedProcess == DataChangedProcess.Invoking)
            {
                // Invoke
                if (GetObjectOrder(this.dataChangedProccessObject) < GetObjectOrder(object_))
                    DoDataChangedInvoke(object_);
            }
        }

        /// <summary>
        /// Lock handling for reduce data change events
        /// </summary>
        public void LockDataChangedProccess()
        {
            // Nested locks are ignored. Only the outermost Lock/Unlock pair opens and closes the
            // batch, and the cache is cleared for each new batch.
            if (this.dataChangedProcess != DataChangedProcess.Idle)
                return;

            this.dataChangedProcess = DataChangedProcess.Locked;
            this.dataChangedProccessObject = null;
        }

        /// <summary>
        /// Unlock handling for reduce data change events
        /// </summary>
        public void UnlockDataChangedProccess()
        {
            // Only a Locked process delivers. The state stays Invoking during delivery, so
            // handlers that report further changes do not start a second batch.
            if (this.dataChangedProcess != DataChangedProcess.Locked)
                return;
            this.dataChangedProcess = DataChangedProcess.Invoking;

            if (this.dataChangedProccessObject != null)
                DoDataChangedInvoke(this.dataChangedProccessObject);
            this.dataChangedProccessObject = null;

            this.dataChangedProcess = DataChangedProcess.Idle;
        }

        /// <summary>
        /// Selection changed
        /// </summary>
        /// <param name="object_"></param>
        public virtual void SelectionChanged(
            object object_)
        {
            // This is the same batching as for data changes. There is no Invoking branch, so
            // selection changes reported while selection notifications are being delivered are
            // dropped.
            if (this.selectionChangedProcess == SelectionChangedProcess.Idle)
            {
                // Lock process
                LockSelectionChangedProcess();

                // Invoke
                this.SelectionChanged(object_);

                // Unlock
                UnlockSelectionChangedProcess();
            }
            else if (this.selectionChangedProcess == SelectionChangedProcess.Locked)
            {
                // Cache object
                if (GetObjectOrder(this.selectionChangedProcessObject) < GetObjectOrder(object_))
                    this.selectionChangedProcessObject = object_;
            }
        }

        /// <summary>
        /// Lock handling for reduce data change events
        /// </summary>
        public void LockSelectionChangedProcess()
        {
            if (this.selectionChangedProcess != SelectionChangedProcess.Idle)
                return;

            this.selectionChangedProcess = SelectionChangedProcess.Locked;
            this.selectionChangedProcessObject = null;
        }

        /// <summary>
        /// Unlock handling for reduce data change events
        /// </summary>
        public void UnlockSelectionChangedProcess()
        {
            if (this.selectionChangedProcess != SelectionChangedProcess.Locked)
                return;
            this.selectionChangedProcess = SelectionChangedProcess.Invoking;

            if (this.selectionChangedProcessObject != null)
                DoSelectionChangedInvoke(this.selectionChangedProcessObject);
            this.selectionChangedProcessObject = null;

            this.selectionChangedProcess = SelectionChangedProcess.Idle;
        }

        /// <summary>
        /// Lock data changed and selection changed process
        /// </summary>
        public void LockProcessingEvents()
        {
            // Both channels are locked together so one user action produces at most one data and
            // one selection notification. Data is unlocked first, so data notifications go out
            // before selection notifications.
            LockDataChangedProccess();
            LockSelectionChangedProcess();
        }

        /// <summary>
        /// Unlock data changed and selection changed process
        /// </summary>
        public void UnlockProcessingEvents()
        {
            UnlockDataChangedProccess();
            UnlockSelectionChangedProcess();
        }

        /// <summary>
        /// Attach editor
        /// </summary>
        /// <param name="editor"></param>
        public void AttachEditor(
            TEditor editor)
        {
            if (this.editors.Contains(editor))
                return;

            this.editors.Add(editor);
        }

        /// <summary>
        /// Detach editor
        /// </summary>
        /// <param name="editor"></param>
        public void DetachEditor(
            TEditor editor)
        {
            if (!this.editors.Contains(editor))
                return;

            this.editors.Remove(editor);
        }

        /// <summary>
        /// Do data changed invoke
        /// </summary>
        /// <param name="object_"></param>
        private void DoDataChangedInvoke(
            object object_)
        {
            // This flag is set once and never cleared here. It records that at least one data
            // notification was delivered.
            this.somethingHasBeenChanged = true;

            // Signalize about all editors
            foreach (var editor in this.editors)
            {
                // Create object
                PendingNotification eo = new PendingNotification()
                {
                    Editor = editor,
                    Data = object_
                };

                // Skip
                if (this.dataChangedTriggeredEditors.Contains(eo))
                    continue;

                // Add and remove
                this.dataChangedTriggeredEditors.Add(eo);
                editor.DataChanged(object_);
                this.dataChangedTriggeredEditors.Remove(eo);
            }

            // Clone list for save it from delete
            List<IObserver<TContext, TEditor, TSelection, TTool, TSubTool>> list = new List<IObserver<TContext, TEditor, TSelection, TTool, TSubTool>>();
            // Observers are copied first so a handler can attach or detach observers without
            // breaking the enumeration.
            foreach (var observer in this.observers)
                list.Add(observer);

            // Signalize about all observers
            foreach (var observer in list)
                observer.DataChanged(object_);
        }

        /// <summary>
        /// Do selection changed invoke
        /// </summary>
        /// <param name="object_"></param>
        private void DoSelectionChangedInvoke(
            object object_)
        {
            // Signalize about all editors
            foreach (var editor in this.editors)
            {
                // Create object
                PendingNotification eo = new PendingNotification()
                {
                    Editor = editor,
                    Data = object_
                };

                // Skip
                if (this.selectionChangedTriggeredEditors.Contains(eo))
                    continue;

                // Add and remove
                this.selectionChangedTriggeredEditors.Add(eo);
                editor.SelectionChanged(object_);
                this.selectionChangedTriggeredEditors.Remove(eo);
            }

            // Clone list for save it from delete
            List<IObserver<TContext, TEditor, TSelection, TTool, TSubTool>> list = new List<IObserver<TContext, TEditor, TSelection, TTool, TSubTool>>();
            foreach (var observer in this.observers)
                list.Add(observer);

            // Signalize about all observers
            foreach (var observer in list)
                observer.SelectionChanged(selectionChangedProcessObject);
        }

        /// <summary>
        /// Helping structure - Editor and Object pair
        /// </summary>
        private struct PendingNotification
        {
            /// <summary>
            /// Editor
            /// </summary>
            public TEditor Editor;

            /// <summary>
            /// Object
            /// </summary>
            public object Data;
        }

        /// <summary>
        /// Data changed process enum
        /// </summary>
        private enum DataChangedProcess
        {
            Idle,
            Locked,
            Invoking
        }

        /// <summary>
        /// Selection changed process enum
        /// </summary>
        private enum SelectionChangedProcess
        {
            Idle,
            Locked,
            Invoking
        }

        /// <summary>
        /// Is order type for object
        /// </summary>
        /// <param name="object_"></param>
        /// <returns></returns>
        private bool IsOrderTypeForObject(
            object object_)
        {
            // Returns false for null and for objects whose type is not assignable to any entry in
            // objectTypes.
            return GetObjectTypeOrder(object_) != -1;
        }

        /// <summary>
        /// Get object type order
        /// </summary>
        /// <param name="object_"></param>
        /// <returns></returns>
        private int GetObjectTypeOrder(
            object object_)
        {
            if (object_ == null)
                return -1;

            // Entries are checked in array order and the first assignable type wins, so a base
            // type listed early captures all of its subclasses.
            for (int i = 0; i < this.objectTypes.Length; i++)
                if (this.objectTypes[i].IsAssignableFrom(object_.GetType()))
                    return i;

            return -1;
        }

        /// <summary>
        /// Get object order
        /// </summary>
        /// <param name="object_"></param>
        /// <returns></returns>
        private int GetObjectOrder(
            object object_)
        {
            // The order is inverted so earlier types rank higher. With 3 types, index 0 gives 3,
            // index 2 gives 1, and an unmatched object or null gives 0.
            int index = GetObjectTypeOrder(object_);

            if (index == -1)
                return 0;

            return this.objectTypes.Length - index;
        }
    }
}
