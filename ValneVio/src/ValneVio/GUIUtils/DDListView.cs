/*
 * A ListView that lets the user reorder items by dragging them with the left mouse button. It does
 * not move any items itself: on drop it raises ItemsOrderChanged with the dragged item's index and
 * the target index, and the subscriber performs the move. While dragging, each mouse move marks
 * the top or bottom edge of the item under the cursor, and after each native paint a red line with
 * arrowheads is drawn at that edge. Left-button presses are kept from base.OnMouseDown, so the
 * MouseDown event is not raised for them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ValneVio.GUIUtils
{
    public class DDListView : ListView
    {
        #region Private-Member-Variables


        /// <summary>
        /// This member is for making the DD-List-View Control work.
        /// </summary>
        private EventHandler<OrderEventArgs> mOrderEvent;

        /// <summary>
        /// Private Moveable list-item.
        /// </summary>
        private ListViewItem mMoveableItem;

        /// <summary>
        /// Private Integer-Variable for indexing.
        /// </summary>
        private int mArrowTopDrawIndex = -1;

        /// <summary>
        /// Private Integer-Variable for indexing.
        /// </summary>
        private int mArrowBottomDrawIndex = -1;

        #endregion

        #region Constructors

        public DDListView()
        {
        }

        /// <summary>
        /// NewIndex is the index to insert at, counted in the list before the dragged item is
        /// removed, and is clamped to Count - 1.
        /// </summary>
        public class OrderEventArgs : EventArgs
        {
            #region Private-Members

            /// <summary>
            /// Private Integer-Variable used for which Item to move.
            /// </summary>
            private int mItemToMove;

            /// <summary>
            /// Private Integer-Variable for the new index.
            /// </summary>
            private int mNewIndex;

            #endregion Private-Members

            #region Public-Members

            #region Constructor

            /// <summary>
            /// Constructor
            /// </summary>
            public OrderEventArgs()
                : base()
            {
            }

            #endregion Constructor

            #region Properties

            /// <summary>
            /// Public Integer-Property for Private-Variable ItemToMove.
            /// </summary>
            public int ItemToMove
            {
                get { return mItemToMove; }
                set { mItemToMove = value; }
            }

            /// <summary>
            /// Public Integer-Property for Private-Variable NewIndex.
            /// </summary>
            public int NewIndex
            {
                get { return mNewIndex; }
                set { mNewIndex = value; }
            }

            #endregion Properties
            #endregion Public-Members
        }

        #endregion

        #region Events

        /// <summary>
        /// For Making DDListView work.
        /// Used for when an Item has been dragged and dropped.
        /// </summary>
        [System.ComponentModel.Category("Order Changed")]
        [System.ComponentModel.Description
            ("Called when items should be swapped")]
        public event EventHandler<OrderEventArgs> ItemsOrderChanged
        {
            add
            {
                mOrderEvent = (EventHandler<OrderEventArgs>)
                                Delegate.Combine(mOrderEvent, value);
            }
            remove
            {
                mOrderEvent = (EventHandler<OrderEventArgs>)
                                Delegate.Remove(mOrderEvent, value);
            }
        }

        #endregion Events

        #region Methods

        /// <summary>
        /// Overriden MouseDown to get which Item is being dragged.
        /// </summary>
        /// <param name="e">Mouse Event Args</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                mMoveableItem = this.GetItemAt(e.X, e.Y);
                // Capturing the mouse keeps move and up events coming to this control even when
                // the cursor leaves it.
                this.Capture = true;
            }
            else
            {
                base.OnMouseDown(e);
            }
        }

        /// <summary>
        /// Overriden MouseMove for drawing line on mouseup
        /// where item should drop
        /// </summary>
        /// <param name="e">MouseEventArgs</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (mMoveableItem == null)
                return;
            // Y is clamped to one pixel above the last item's bottom, so dragging below the list
            // targets the last item; x = 0 means only the vertical position picks the item.
            int scrollY = Math.Min(e.Y, this.Items[this.Items.Count - 1].
                GetBounds(ItemBoundsPortion.Entire).Bottom - 1);

            ListViewItem item = this.GetItemAt(0, scrollY);
            // There is no item at this point, for example above the first row, so the marker is
            // left unchanged.
            if (item == null) return;

            Rectangle itemRectangle = item.GetBounds(
                                            ItemBoundsPortion.Entire);

            // The upper half of the item marks its top edge and the lower half marks its bottom
            // edge. For an item with Top 40 and Height 18 the split is at 49: Y = 45 marks the top
            // edge, Y = 52 the bottom edge.
            if (e.Y < itemRectangle.Top + (itemRectangle.Height / 2))
            {
                mArrowTopDrawIndex = item.Index;
                mArrowBottomDrawIndex = -1;
            }
            else
            {
                mArrowTopDrawIndex = -1;
                mArrowBottomDrawIndex = item.Index;
            }
            this.Invalidate();
        }

        /// <summary>
        /// Overriden OnMouseUp for handling the drop
        /// and performing a ItemOrderEvent
        /// </summary>
        /// <param name="e">Mouse event info</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Capture is released first, so it is undone even when no drag was in progress.
            this.Capture = false;
            if (mMoveableItem == null) return;

            // The finally block runs on every exit, including the early return below, so the drag
            // item and cursor are always reset.
            try
            {

                int scrollY = Math.Min(e.Y, this.Items[this.Items.Count - 1].
                    GetBounds(ItemBoundsPortion.Entire).Bottom - 1);

                ListViewItem item = this.GetItemAt(0, scrollY);
                if (item == null) return;

                Rectangle itemRectangle = item.GetBounds(
                                            ItemBoundsPortion.Entire);

                bool insertBefore;
                if (e.Y < itemRectangle.Top + (itemRectangle.Height / 2))
                {
                    insertBefore = true;
                }
                else
                {
                    insertBefore = false;
                }

                // Dropping an item on itself raises no event.
                if (mMoveableItem != item && mOrderEvent != null)
                {
                    int itemToMoveIndex = mMoveableItem.Index;
                    // Dropping index 1 on the lower half of item 4 gives 5; with 5 items, 5 equals
                    // Count and becomes 4. Dropping on the upper half of item 0 gives 0.
                    int newIndex = insertBefore ? item.Index : item.Index + 1;

                    if (newIndex == this.Items.Count)
                        newIndex--;

                    mOrderEvent(this, new OrderEventArgs
                    {
                        ItemToMove = itemToMoveIndex,
                        NewIndex = newIndex
                    });
                }
                mArrowBottomDrawIndex = -1;
                mArrowTopDrawIndex = -1;
                this.Invalidate();
            }
            finally
            {
                mMoveableItem = null;
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Overriden Default-Window-Procedure for drawing the drop marker
        /// after the control has been painted.
        /// </summary>
        /// <param name="m">Message</param>
        protected override void DefWndProc(ref Message m)
        {
            base.DefWndProc(ref m);
            // The base paints first and the marker is drawn afterwards, so the native painting
            // does not cover it.
            if (m.Msg == 0x000F) //OnPaint
            {
                // The index is range-checked because items may have been removed since the marker
                // was set.
                if (mArrowTopDrawIndex >= 0 &&
                    mArrowTopDrawIndex < this.Items.Count)
                {
                    Rectangle itemRectangle = this.Items[mArrowTopDrawIndex].
                        GetBounds(ItemBoundsPortion.Entire);

                    DrawArrow(itemRectangle.Left, itemRectangle.Right,
                                itemRectangle.Top);
                }
                if (mArrowBottomDrawIndex >= 0 &&
                    mArrowBottomDrawIndex < this.Items.Count)
                {
                    Rectangle itemRectangle = this.Items[mArrowBottomDrawIndex].
                        GetBounds(ItemBoundsPortion.Entire);

                    DrawArrow(itemRectangle.Left, itemRectangle.Right,
                                itemRectangle.Bottom);
                }
            }
        }

        /// <summary>
        /// Private-Function for DrawingArrow on control itself
        /// </summary>
        /// <param name="left">Left-Value</param>
        /// <param name="right">Right-Value</param>
        /// <param name="y">Y-Value</param>
        private void DrawArrow(int left, int right, int y)
        {
            // A new Graphics is created for each call and disposed by the using block.
            using (Graphics g = this.CreateGraphics())
            {
                g.DrawLine(Pens.Red, left, y, right - 1, y);
                // The left arrowhead points right, is 7 pixels long and spans 8 pixels vertically;
                // the right arrowhead mirrors it 8 pixels long, pointing left.
                Point[] p1 = {
                                 new Point(left, y - 4),
                                 new Point(left + 7, y),
                                 new Point(left, y + 4)
                             };
                Point[] p2 = {
                                 new Point(right, y - 4),
                                 new Point(right - 8, y),
                                 new Point(right, y + 4)
                             };
                g.FillPolygon(Brushes.Red, p1);
                g.FillPolygon(Brushes.Red, p2);
            }
        }

        #endregion
    }
}
