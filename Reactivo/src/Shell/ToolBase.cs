using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ValneVio.SystemUtils;

namespace Shell
{
    /// <summary>
    /// Base class for an editor tool.  All editor tools derive from this class to respond
    /// to input events from the editor.  Since a tool will often need to set and track state
    /// it is better for a tool to be a class that derives from this base.
    /// </summary>
    public abstract class ToolBase
    {
        private ToolContext m_context;
        private Point m_lastDragPosition;
        private bool m_active;


        public abstract string Name { get; }

        public abstract void DeletePressed();

        public ToolBase(ToolContext context)
        {
            m_context = context;
        }

        public virtual System.Windows.Media.Imaging.BitmapImage ToolIcon { get { return null; } }

        public virtual void OnActivated()
        {
        }

        /// <summary>
        /// Renders the tool to the editor.
        /// </summary>
        /// <param name="drawingContext">Drawing context provided by the editor.</param>
        public virtual void OnRender(DrawingContext drawingContext)
        {
            CurveRenderer.DrawCurve(drawingContext, GetOwner());
        }

        /// <summary>
        /// Called when the mouse is pressed on the editor.
        /// </summary>
        /// <param name="e">The state of the mouse.</param>
        /// <returns>Returns true if the tool wishes to capture the mouse.</returns>
        public bool HandleMouseDown(PointerState e)
        {
            // The position is recorded and dragging is reset, so IsDragging stays false until the
            // first move.
            m_lastDragPosition = e.GetPosition();
            m_active = false;
            return OnMouseDown(e);
        }

        /// <summary>
        /// Called when the mouse moves while captured.
        /// </summary>
        /// <param name="e">The state of the mouse</param>
        public void HandleMouseMove(PointerState e)
        {
            m_active = true;
            OnMouseMove(e);
        }

        /// <summary>
        /// Called when the mouse is released from capture.
        /// </summary>
        /// <param name="e">The state of the mouse.</param>
        public void HandleMouseUp(PointerState e)
        {
            OnMouseUp(e);
            m_active = false;
        }

        public virtual bool OnMouseWheel(PointerState e, MouseWheelEventArgs wheelEvent)
        {
            return false;
        }
        public virtual bool OnKeyDown(Key key, uint modifiers)
        {
            return false;
        }
        public virtual bool OnKeyUp(Key key, uint modifiers)
        {
            return false;
        }

        public virtual void OnDragEnter(Point point, IDataObject dataObject)
        {
        }
        public virtual void OnDrop(Point point, IDataObject dataObject)
        {
        }

        public virtual void OnMouseEnter()
        {
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
        }
        public virtual void OnMouseLeave()
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Called when the mouse is pressed on the editor.
        /// </summary>
        /// <param name="e">The state of the mouse when it was pressed.</param>
        /// <returns>Returns true to capture the mouse</returns>
        protected virtual bool OnMouseDown(PointerState e)
        { 
            return false;
        }

        /// <summary>
        /// Called when the mouse moves while captured.
        /// </summary>
        /// <param name="e">The state of the mouse while moving.</param>
        protected virtual void OnMouseMove(PointerState e)
        {
        }

        /// <summary>
        /// Called when the mouse is released from capture.
        /// </summary>
        /// <param name="e">The state of the mouse when it was released.</param>
        protected virtual void OnMouseUp(PointerState e)
        {
        }


        /// <summary>
        /// Iterates through the points whose indices are selected in the editor.
        /// </summary>
        /// <param name="iterator">The function to be called for each selected point</param>
        protected void ForEachSelectedPoint(Action<int, Curve, object> iterator, object pvoid)
        {
            // Selection entries whose shape index or point index is out of range are skipped
            // without raising an error.
            foreach (UniverseMapping selection in GetOwner().GetSelectionSet().GetUniverses())
            {
                if (!Arrays.IsInArrayRange(selection.GetUniverse(), GetOwner().GetShapes()))
                {
                    continue;
                }

                Curve shape = GetOwner().GetShapes()[selection.GetUniverse()];
                for (int i = 0; i < selection.GetChannels().Count; i++)
                {
                    int pointIndex = selection.GetChannels()[i];
                    if (Arrays.IsInArrayRange(pointIndex, shape.GetStrokes()))
                    {
                        iterator(pointIndex, shape, pvoid);
                    }
                }
            }
        }

        /// <summary>
        /// Iterates through all points of all shapes.
        /// </summary>
        /// <param name="iterator">The function to be called for each point</param>
        protected void ForEachPoint(Action<int, Curve, object> iterator, object pvoid)
        {
            foreach (Curve shape in GetOwner().GetShapes())
            {
                for (int i = 0; i < shape.GetStrokes().Count; i++)
                {
                    iterator(i, shape, pvoid);
                }
            }
        }

        /// <summary>
        /// Snaps a position to the center of a grid cell if snap settings are enabled.
        /// </summary>
        /// <param name="point">point to snap</param>
        /// <returns>the snapped point</returns>
        protected Point SnapToGrid(Point point)
        {
            if (!GetOwner().GetEditState().GetUseGrid() || GetOwner().GetEditState().GetGridResolution() <= 0)
            {
                return point;
            }

            return new Point(
                (Math.Floor(point.X * GetOwner().GetEditState().GetGridResolution()) + 0.5) / GetOwner().GetEditState().GetGridResolution(),
                (Math.Floor(point.Y * GetOwner().GetEditState().GetGridResolution()) + 0.5) / GetOwner().GetEditState().GetGridResolution());
        }

        protected bool IsDragging()
        {
            return m_active;
        }

        protected Point GetLastPosition()
        {
            return m_lastDragPosition;
        }

        internal ToolContext GetOwner()
        {
            return m_context;
        }
    }
}
