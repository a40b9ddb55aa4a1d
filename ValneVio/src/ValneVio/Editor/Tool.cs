/*
 * A tool sits between an editor and its sub tools. The editor calls the selected tool for input,
 * drawing and change notifications, and the tool passes each call to its own selected sub tool, or
 * ignores it when none is selected. Editor wraps each input call in the context's event lock, so
 * data and selection changes raised by a sub tool are collected until the handler returns. The
 * tool records the mouse down and move positions before delegating. The subTools array is left for
 * derived classes to fill, and while it is null no sub tool can be selected.
 */
namespace ValneVio.Editor
{
    using System.Linq;

    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows;

    /// <summary>
    /// Tool
    /// </summary>
    public abstract class Tool <TContext, TEditor, TSelection, TTool, TSubTool>
        where TContext : Context <TContext, TEditor, TSelection, TTool, TSubTool>
        where TEditor : Editor <TContext, TEditor, TSelection, TTool, TSubTool>
        where TSelection : Selection <TContext, TEditor, TSelection, TTool, TSubTool>
        where TTool : Tool <TContext, TEditor, TSelection,TTool, TSubTool>
        where TSubTool : SubTool <TContext, TEditor, TSelection, TTool, TSubTool>
    {
        /// <summary>
        /// Editor
        /// </summary>
        protected TEditor editor;

        /// <summary>
        /// Context
        /// </summary>
        protected TContext context;

        /// <summary>
        /// Selected Sub Tool
        /// </summary>
        private TSubTool selectedSubTool;

        /// <summary>
        /// Sub Tools
        /// </summary>
        protected TSubTool[] subTools;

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
        /// <param name="editor"></param>
        public Tool(
            TEditor editor)
        {
            // Editor's constructor sets its context before anything else runs, so a tool built
            // from an existing editor stores that same context reference here.
            this.editor = editor;
            this.context = editor.Context;
        }

        /// <summary>
        /// SelectedSubTool
        /// </summary>
        public virtual TSubTool SelectedSubTool
        {
            get
            {
                return this.selectedSubTool;
            }
            set
            {
                // Until a derived class fills subTools, every assignment is ignored and the
                // selection stays null.
                if (this.Tools == null)
                    return;

                // Reassigning the current sub tool returns here, so it is not deactivated and
                // reactivated and no change hook runs.
                if (this.selectedSubTool == value)
                    return;

                // Only members of the array are accepted. Any other value leaves the selection
                // unchanged without an error, and that includes null unless the array holds a null
                // entry.
                if (this.Tools.Contains(value))
                {
                    // The old sub tool is deactivated before the field changes and the new one is
                    // activated after it, so two sub tools are never active at the same time.
                    if (this.selectedSubTool != null)
                        this.selectedSubTool.Unactivate();

                    this.selectedSubTool = value;

                    if (this.selectedSubTool != null)
                        this.selectedSubTool.Activate();

                    // This calls the tool's own hook, which is empty here, and not the editor's.
                    // Derived tools override it to react to a sub tool switch.
                    this.SelectedToolChanged();
                }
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
        /// Sub Tools
        /// </summary>
        public TSubTool[] Tools
        {
            get
            {
                // Tools exposes the sub tool array itself, so SelectedSubTool can only be given
                // one of its entries.
                return this.subTools;
            }
        }

        /// <summary>
        /// Activate tool
        /// </summary>
        public virtual void Activate()
        {
            // Editor.SelectedTool calls this when the tool becomes selected, so activation passes
            // down to whichever sub tool was selected before.
            if (this.selectedSubTool == null)
                return;

            this.selectedSubTool.Activate();
        }

        /// <summary>
        /// Unactive tool
        /// </summary>
        public virtual void Unactivate()
        {
            // Deactivation passes down the same way, but the sub tool stays selected and is
            // reactivated when the tool is selected again.
            if (this.selectedSubTool == null)
                return;

            this.selectedSubTool.Unactivate();
        }

        /// <summary>
        /// Data changed
        /// </summary>
        /// <param name="changedObject"></param>
        public virtual void DataChanged(
            object changedObject)
        {
            // Change notifications from the context reach only the selected sub tool. Sub tools
            // that are not selected get nothing and must refresh themselves when they are
            // activated.
            if (this.selectedSubTool == null)
                return;

            this.selectedSubTool.DataChanged(changedObject);
        }

        /// <summary>
        /// Selection changed
        /// </summary>
        /// <param name="changedObject"></param>
        public virtual void SelectionChanged(
            object changedObject)
        {
            if (this.selectedSubTool == null)
                return;

            this.selectedSubTool.SelectionChanged(changedObject);
        }

        /// <summary>
        /// Selected Tool changed
        /// </summary>
        public virtual void SelectedToolChanged()
        { }

        /// <summary>
        /// Double clicked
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
            // A double click has no return value, so whether it was handled is not reported back.
            if (this.selectedSubTool == null)
                return;

            this.selectedSubTool.DoubleClick(
                mousePos,
                ctrlIsDown,
                altIsDown,
                shiftIsDown);
        }

        /// <summary>
        /// Left mouse down
        /// </summary>
        /// <param name="mousePos"></param>
        /// <param name="ctrlIsDown"></param>
        /// <param name="altIsDown"></param>
        /// <param name="shiftIsDown"></param>
        /// <returns></returns>
        public virtual bool LeftMouseDown(
            Point mousePos,
            bool ctrlIsDown,
            bool altIsDown,
            bool shiftIsDown)
        {
            // The position is stored before the null check, so it is kept even when no sub tool is
            // selected. In that case the method returns false, and Editor.LeftMouseDown passes
            // that result to its caller.
            mouseDownPos = mousePos;

            if (this.selectedSubTool == null)
                return false;

            return this.selectedSubTool.LeftMouseDown(
                mousePos,
                ctrlIsDown,
                altIsDown,
                shiftIsDown);
        }

        /// <summary>
        /// Mouse move
        /// </summary>
        /// <param name="mousePos"></param>
        /// <param name="isPressed"></param>
        /// <param name="ctrlIsDown"></param>
        /// <param name="altIsDown"></param>
        /// <param name="shiftIsDown"></param>
        public virtual void MouseMove(
            Point mousePos,
            bool isPressed,
            bool ctrlIsDown,
            bool altIsDown,
            bool shiftIsDown)
        {
            // Together with mouseDownPos this gives the drag offset. For example, a press at
            // (10,10) and a move to (15,8) give an offset of (5,-2).
            mouseMovePos = mousePos;

            if (this.selectedSubTool == null)
                return;

            this.selectedSubTool.MouseMove(
                mousePos,
                isPressed,
                ctrlIsDown,
                altIsDown,
                shiftIsDown);
        }

        /// <summary>
        /// Left mouse up
        /// </summary>
        /// <param name="mousePos"></param>
        /// <param name="ctrlIsDown"></param>
        /// <param name="altIsDown"></param>
        /// <param name="shiftIsDown"></param>
        public virtual void LeftMouseUp(
            Point mousePos,
            bool ctrlIsDown,
            bool altIsDown,
            bool shiftIsDown)
        {
            // Unlike mouse down and mouse move, releasing the button records no position.
            if (this.selectedSubTool == null)
                return;

            this.selectedSubTool.LeftMouseUp(
                mousePos,
                ctrlIsDown,
                altIsDown,
                shiftIsDown);
        }

        /// <summary>
        /// Key down
        /// </summary>
        /// <param name="key"></param>
        /// <param name="counter"></param>
        public virtual bool KeyDown(
            Key key,
            uint counter)
        {
            // The counter comes from Editor and counts the KeyDown calls for this key since its
            // last KeyUp, so the third repeat arrives as 3. False means the key was not handled.
            if (this.selectedSubTool == null)
                return false;

            return this.selectedSubTool.KeyDown(key, counter);
        }

        /// <summary>
        /// Key up
        /// </summary>
        /// <param name="key"></param>
        /// <param name="counter"></param>
        public virtual bool KeyUp(
            Key key,
            uint counter)
        {
            if (this.selectedSubTool == null)
                return false;

            return this.selectedSubTool.KeyUp(key, counter);
        }

        /// <summary>
        /// Mouse enter
        /// </summary>
        public virtual void MouseEnter()
        {
            if (this.selectedSubTool == null)
                return;

            this.selectedSubTool.MouseEnter();
        }

        /// <summary>
        /// Mouse leave
        /// </summary>
        public virtual void MouseLeave()
        {
            if (this.selectedSubTool == null)
                return;

            this.selectedSubTool.MouseLeave();
        }

        /// <summary>
        /// Drag over
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="d"></param>
        public virtual void DragOver(Point pos, IDataObject d)
        {
            // The drag data object is passed through unchanged, and the sub tool decides what to
            // do with it.
            if (this.selectedSubTool == null)
                return;

            this.selectedSubTool.DragOver(pos, d);
        }

        /// <summary>
        /// Drop
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="d"></param>
        public virtual void Drop(Point pos, IDataObject d)
        {
            if (this.selectedSubTool == null)
                return;

            this.selectedSubTool.Drop(pos, d);
        }

        /// <summary>
        /// Draw
        /// </summary>
        /// <param name="dc"></param>
        public virtual void Draw(DrawingContext dc)
        {
            // Editor.Draw calls this. With no sub tool selected, nothing is drawn.
            if (this.selectedSubTool == null)
                return;

            this.selectedSubTool.Draw(dc);
        }
    }
}
