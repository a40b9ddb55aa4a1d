namespace ValneVio.Editor
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// SubTool
    /// </summary>
    public abstract class SubTool <TContext, TEditor, TSelection, TTool, TSubTool>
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
        /// Mouse Down Position
        /// </summary>
        private Point mouseDownPos = new Point(0, 0);

        /// <summary>
        /// Mouse Move Position
        /// </summary>
        private Point mouseMovePos = new Point(0, 0);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="editor"></param>
        public SubTool(
            TEditor editor)
        {
            this.editor = editor;
            // The context is taken from the editor, so the editor must have its context set before
            // sub tools are created.
            this.context = editor.Context;
        }

        /// <summary>
        /// Context
        /// </summary>
        public TContext EditorContext
        {
            get
            {
                return this.context;
            }
        }

        /// <summary>
        /// Activate sub tool
        /// </summary>
        public virtual void Activate()
        { }

        /// <summary>
        /// Unactive sub tool
        /// </summary>
        public virtual void Unactivate()
        { }

        /// <summary>
        /// DataChanged
        /// </summary>
        /// <param name="changedObject"></param>
        public virtual void DataChanged(object changedObject)
        { }

        /// <summary>
        /// SelectionChanged
        /// </summary>
        /// <param name="changedObject"></param>
        public virtual void SelectionChanged(object changedObject)
        { }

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
        { }

        /// <summary>
        /// Left mouse down
        /// </summary>
        /// <param name="mousePos"></param>
        /// <param name="ctrlIsDown"></param>
        /// <param name="altIsDown"></param>
        /// <param name="shiftIsDown"></param>
        public virtual bool LeftMouseDown(
            Point mousePos,
            bool ctrlIsDown,
            bool altIsDown,
            bool shiftIsDown)
        {
            // The default press starts a drag: start and current position coincide, so MouseMoving
            // is (0,0), and true reports the press as handled.
            MouseDownPos = mousePos;
            MouseMovePos = mousePos;
            return true;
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
            // Only the current point moves. The down position stays fixed until the next press.
            MouseMovePos = mousePos;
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
        { }

        /// <summary>
        /// Mouse enter
        /// </summary>
        public virtual void MouseEnter()
        { }

        /// <summary>
        /// Mouse leave
        /// </summary>
        public virtual void MouseLeave()
        { }

        /// <summary>
        /// Drag over
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="dragData"></param>
        public virtual void DragOver(
            Point pos,
            IDataObject dragData)
        {
        }

        /// <summary>
        /// Drop
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="dropData"></param>
        public virtual void Drop(
            Point pos,
            IDataObject dropData)
        {
        }

        /// <summary>
        /// Draw
        /// </summary>
        /// <param name="dc"></param>
        public virtual void Draw(DrawingContext dc)
        { }

        /// <summary>
        /// Key down
        /// </summary>
        /// <param name="key"></param>
        /// <param name="counter"></param>
        public virtual bool KeyDown(
            Key key,
            uint counter)
        {
            return false;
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
            return false;
        }

        /// <summary>
        /// Mouse Down Position
        /// </summary>
        #region Mouse Start (Down) Position
        protected Point MouseDownPos
        {
            get
            {
                return this.mouseDownPos;
            }
            set
            {
                this.mouseDownPos = value;
            }
        }
        #endregion Mouse Start (Down) Position

        /// <summary>
        /// Mouse Move Position
        /// </summary>
        #region Mouse Move (End or Now) Position
        protected Point MouseMovePos
        {
            get
            {
                return this.mouseMovePos;
            }
            set
            {
                this.mouseMovePos = value;
            }
        }
        #endregion Mouse Move (End or Now) Position

        /// <summary>
        /// Mouse moving: X and Y diffs
        /// </summary>
        protected Vector MouseMoving
        {
            get
            {
                // The vector is the offset of the current point from the press point. For a press
                // at (10,20) and a move to (15,18), the result is (5,-2).
                return new Vector()
                {
                    X = this.mouseMovePos.X - this.mouseDownPos.X,
                    Y = this.mouseMovePos.Y - this.mouseDownPos.Y
                };
            }
            set
            {
                // Setting the vector moves the current point relative to the press point and
                // leaves the press point unchanged.
                MouseMovePos = new Point()
                {
                    X = this.mouseDownPos.X + value.X,
                    Y = this.mouseDownPos.Y + value.Y
                };
            }
        }
    }
}
