namespace ValneVio.Editor
{
    using System.Linq;
    using System.Collections.Generic;

    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows;
    using System;

    /// <summary>
    /// Editor
    /// TContext - type of context
    /// TEditor - type of editor itself
    /// TSelection - type of selection
    /// TTool - type of tool
    /// TSubTool - type of subtool
    /// </summary>
    public abstract class Editor <TContext, TEditor, TSelection, TTool, TSubTool>
        where TContext : Context <TContext, TEditor, TSelection, TTool, TSubTool>
        where TEditor : Editor <TContext, TEditor, TSelection, TTool, TSubTool>
        where TSelection : Selection <TContext, TEditor, TSelection, TTool, TSubTool>
        where TTool : Tool <TContext, TEditor, TSelection,TTool, TSubTool>
        where TSubTool : SubTool <TContext, TEditor, TSelection, TTool, TSubTool>
    {
        /// <summary>
        /// Event processing flag
        /// </summary>
        private bool eventIsProcessing = false;

        /// <summary>
        /// Context
        /// </summary>
        protected TContext context;

        /// <summary>
        /// Selected Tool
        /// </summary>
        private TTool selectedTool;

        /// <summary>
        /// Tools
        /// </summary>
        protected TTool[] tools;

        /// <summary>
        /// Mouse pressed
        /// </summary>
        private bool mouseIsPressed = false;

        /// <summary>
        /// Mouse inside flag
        /// </summary>
        private bool mouseIsInside = false;

        /// <summary>
        /// Observers
        /// </summary>
        private List<IObserver<TContext, TEditor, TSelection, TTool, TSubTool>> observers = new List<IObserver<TContext, TEditor, TSelection, TTool, TSubTool>>();

        /// <summary>
        /// Activated keys
        /// </summary>
        private Dictionary<Key, uint> activatedKeys = new Dictionary<Key, uint>();

        /// <summary>
        /// Mouse Position
        /// </summary>
        protected Point mousePos = new Point(0, 0);

        /// <summary>
        /// Mouse Down Position
        /// </summary>
        protected Point mouseDownPos = new Point(0, 0);

        /// <summary>
        /// Mouse Move Position
        /// </summary>
        protected Point mouseMovePos = new Point(0, 0);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="editorContext"></param>
        public Editor(
            TContext editorContext)
        {
            context = editorContext;
            // The editor registers itself with the context on construction, so it receives context
            // notifications from then on. The double cast is needed because this cannot be cast
            // directly to the generic parameter TEditor.
            editorContext.AttachEditor((TEditor)(object)this);
        }

        /// <summary>
        /// Selected Tool
        /// </summary>
        public TTool SelectedTool
        {
            get
            {
                return this.selectedTool;
            }
            set
            {
                // Nothing can be selected until the tools array is assigned.
                if (this.Tools == null)
                    return;
                
                if (this.selectedTool == value)
                    return;

                // Only a member of Tools is accepted. A value outside the array, including null
                // unless the array holds null, is silently ignored.
                if (this.Tools.Contains(value))
                {
                    // The old tool is deactivated before the new one is activated, and observers
                    // are notified only after the switch is complete.
                    if (this.selectedTool != null)
                        this.selectedTool.Unactivate();

                    this.selectedTool = value;

                    if (this.selectedTool != null)
                        this.selectedTool.Activate();

                    this.SelectedToolChanged();
                }
            }
        }

        /// <summary>
        /// Selection
        /// </summary>
        public TSelection Selection
        {
            get
            {
                return context.Selection;
            }
        }

        /// <summary>
        /// Tools
        /// </summary>
        public TTool[] Tools
        {
            get
            {
                return this.tools;
            }
        }

        /// <summary>
        /// Context
        /// </summary>
        public TContext Context
        {
            get
            {
                return this.context;
            }
        }

        /// <summary>
        /// Event processing flag
        /// </summary>
        public bool EventIsProcessing
        {
            get
            {
                return this.eventIsProcessing;
            }
        }

        /// <summary>
        /// Mouse pressed
        /// </summary>
        public bool MouseIsPressed
        {
            get
            {
                return this.mouseIsPressed;
            }
        }

        /// <summary>
        /// Mouse inside flag
        /// </summary>
        public bool MouseIsInside
        {
            get
            {
                return this.mouseIsInside;
            }
        }

        /// <summary>
        /// Mouse position
        /// </summary>
        public Point MousePos
        {
            get
            {
                return this.mousePos;
            }
        }

        /// <summary>
        /// Observers
        /// </summary>
        public List<IObserver<TContext, TEditor, TSelection, TTool, TSubTool>> Observers
        {
            get
            {
                return this.observers;
            }
        }

        /// <summary>
        /// Draw
        /// </summary>
        /// <param name="dc"></param>
        public virtual void Draw(
            DrawingContext dc)
        {
            if (this.selectedTool == null)
                return;

            this.selectedTool.Draw(dc);
        }

        /// <summary>
        /// Lock context data changed and selection changed process
        /// </summary>
        public void LockProcessingEvents()
        {
            context.LockProcessingEvents();
        }

        /// <summary>
        /// Unlock context data changed and selection changed process
        /// </summary>
        public void UnlockProcessingEvents()
        {
            context.UnlockProcessingEvents();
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
            // The observer is also registered with the context, so it receives data and selection
            // notifications as well as editor events.
            context.Attach(observer);
            observer.OnAttach((TEditor)(object)this);
        }

        /// <summary>
        /// Detach observer
        /// </summary>
        /// <param name="observer"></param>
        public virtual void Detach(
            IObserver<TContext, TEditor, TSelection, TTool, TSubTool> observer)
        {
            if (!this.observers.Contains(observer))
                return;

            this.observers.Remove(observer);
            context.Detach(observer);
            observer.OnDetach((TEditor)(object)this);
        }

        /// <summary>
        /// Is attached observer
        /// </summary>
        /// <param name="observer"></param>
        public bool IsAttached(
            IObserver<TContext, TEditor, TSelection, TTool, TSubTool> observer)
        {
            return this.observers.Contains(observer);
        }

        /// <summary>
        /// Data changed
        /// </summary>
        /// <param name="changedObject"></param>
        public virtual void DataChanged(
            object changedObject)
        {
            if (this.selectedTool == null)
                return;

            this.selectedTool.DataChanged(changedObject);
        }

        /// <summary>
        /// Selection changed
        /// </summary>
        /// <param name="changedObject"></param>
        public virtual void SelectionChanged(
            object changedObject)
        {
            if (this.selectedTool == null)
                return;

            this.selectedTool.SelectionChanged(changedObject);
        }

        /// <summary>
        /// Selected tool changed
        /// </summary>
        public virtual void SelectedToolChanged()
        {
            // Clone list for save it from delete
            List<IObserver<TContext, TEditor, TSelection, TTool, TSubTool>> list = new List<IObserver<TContext, TEditor, TSelection, TTool, TSubTool>>();
            foreach (var observer in this.observers)
                list.Add(observer);

            // Signalize about all observers
            foreach (var observer in list)
                observer.SelectedToolChanged();

            // Observers are notified before the tools, and the tools are notified even when the
            // selection is cleared.
            if (this.tools == null)
                return;

            // Signalize about all tools
            foreach (TTool t in this.tools)
                t.SelectedToolChanged();
        }

        /// <summary>
        /// Double click
        /// </summary>
        /// <param name="mousePos"></param>
        /// <param name="ctrlIsDown"></param>
        /// <param name="altIsDown"></param>
        /// <param name="shiftIsDown"></param>
        public virtual void DoubleClick(
            Point mousePos,
            bool ctrlIsDown,
            bool altIsDown,
            bool shiftIsDown)
        {
            if (this.selectedTool == null)
                return;

            // The context is locked for the duration of the tool call, so every change the tool
            // reports reaches editors and observers as one notification at unlock.
            eventIsProcessing = true;
            context.LockProcessingEvents();

            selectedTool.DoubleClick(
                mousePos,
                ctrlIsDown,
                altIsDown,
                shiftIsDown);

            context.UnlockProcessingEvents();
            eventIsProcessing = false;
        }

        /// <summary>
        /// Left mouse down
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="ctrlIsDown"></param>
        /// <param name="altIsDown"></param>
        /// <param name="shiftIsDown"></param>
        /// <returns></returns>
        public virtual bool LeftMouseDown(
            Point pos,
            bool ctrlIsDown,
            bool altIsDown,
            bool shiftIsDown)
        {
            // Pressed state and down position are recorded even without a tool, so they stay
            // consistent with the later LeftMouseUp.
            this.mouseIsPressed = true;
            this.mouseDownPos = pos;

            if (this.selectedTool == null)
                return false;

            eventIsProcessing = true;
            context.LockProcessingEvents();

            bool changed = selectedTool.LeftMouseDown(
                pos,
                ctrlIsDown,
                altIsDown,
                shiftIsDown);

            context.UnlockProcessingEvents();
            eventIsProcessing = false;

            return changed;
        }

        /// <summary>
        /// Mouse moved
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="isPressed"></param>
        /// <param name="ctrlIsDown"></param>
        /// <param name="altIsDown"></param>
        /// <param name="shiftIsDown"></param>
        public virtual void MouseMove(
            Point pos,
            bool isPressed,
            bool ctrlIsDown,
            bool altIsDown,
            bool shiftIsDown)
        {
            // The position is updated before the tool check, so MousePos tracks the pointer even
            // with no tool selected.
            mousePos = pos;
            mouseMovePos = pos;

            if (this.selectedTool == null)
                return;

            eventIsProcessing = true;
            context.LockProcessingEvents();

            selectedTool.MouseMove(
                pos,
                isPressed,
                ctrlIsDown,
                altIsDown,
                shiftIsDown);

            context.UnlockProcessingEvents();
            eventIsProcessing = false;
        }

        /// <summary>
        /// Left mouse up
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="ctrlIsDown"></param>
        /// <param name="altIsDown"></param>
        /// <param name="shiftIsDown"></param>
        public virtual void LeftMouseUp(
            Point pos,
            bool ctrlIsDown,
            bool altIsDown,
            bool shiftIsDown)
        {
            if (this.selectedTool == null)
            {
                mouseIsPressed = false;
                return;
            }

            eventIsProcessing = true;
            context.LockProcessingEvents();

            selectedTool.LeftMouseUp(
                pos,
                ctrlIsDown,
                altIsDown,
                shiftIsDown);

            context.UnlockProcessingEvents();
            eventIsProcessing = false;

            // The flag is cleared only after the tool has handled the release, so the tool still
            // sees the button as pressed.
            mouseIsPressed = false;
        }

        /// <summary>
        /// Right mouse down
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="ctrlIsDown"></param>
        /// <param name="altIsDown"></param>
        /// <param name="shiftIsDown"></param>
        /// <returns></returns>
        public virtual bool RightMouseDown(
            Point pos,
            bool ctrlIsDown,
            bool altIsDown,
            bool shiftIsDown)
        {
            return false;
        }

        /// <summary>
        /// Key down
        /// </summary>
        /// <param name="key"></param>
        /// <param name="counter"></param>
        /// <returns></returns>
        protected virtual bool KeyDown(
            Key key,
            uint counter)
        {
            if (this.selectedTool == null)
                return false;

            eventIsProcessing = true;
            context.LockProcessingEvents();

            bool returnValue = selectedTool.KeyDown(
                key,
                counter);

            context.UnlockProcessingEvents();
            eventIsProcessing = false;

            return returnValue;
        }

        /// <summary>
        /// Key down
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual bool KeyDown(
            Key key)
        {
            // The counter counts presses of a key since its last release: 1 for the first KeyDown,
            // 2 for the first auto-repeat, and so on.
            if (!this.activatedKeys.Keys.Contains(key))
                this.activatedKeys.Add(key, 0);

            activatedKeys[key]++;

            return KeyDown(
                key,
                activatedKeys[key]);
        }

        /// <summary>
        /// Key up
        /// </summary>
        /// <param name="key"></param>
        /// <param name="counter"></param>
        /// <returns></returns>
        protected virtual bool KeyUp(
            Key key,
            uint counter)
        {
            if (this.selectedTool == null)
                return false;

            eventIsProcessing = true;
            context.LockProcessingEvents();

            bool returnValue = selectedTool.KeyUp(
                key,
                counter);

            context.UnlockProcessingEvents();
            eventIsProcessing = false;

            return returnValue;
        }

        /// <summary>
        /// Key up
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual bool KeyUp(
            Key key)
        {
            // A KeyUp with no recorded KeyDown passes a counter of 0. Releasing a key resets its
            // count.
            uint counter = 0;

            if (this.activatedKeys.Keys.Contains(key))
            {
                counter = activatedKeys[key];
                this.activatedKeys.Remove(key);
            }

            return KeyUp(
                key,
                counter);
        }

        /// <summary>
        /// Mouse enter
        /// </summary>
        public virtual void MouseEnter()
        {
            if (this.selectedTool == null)
                return;

            // The inside flag only changes when a tool is selected. With no tool, enter and leave
            // leave it unchanged.
            mouseIsInside = true;

            eventIsProcessing = true;
            context.LockProcessingEvents();

            selectedTool.MouseEnter();

            context.UnlockProcessingEvents();
            eventIsProcessing = false;
        }

        /// <summary>
        /// Mouse leave
        /// </summary>
        public virtual void MouseLeave()
        {
            if (this.selectedTool == null)
                return;

            mouseIsInside = false;

            eventIsProcessing = true;
            context.LockProcessingEvents();

            selectedTool.MouseLeave();

            context.UnlockProcessingEvents();
            eventIsProcessing = false;
        }
    }
}
