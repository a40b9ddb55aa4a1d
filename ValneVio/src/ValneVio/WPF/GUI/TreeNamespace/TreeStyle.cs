/*
 * Holds the sizes and colours used to draw a tree of nodes, and derives from them the rectangle of
 * each header part and the overall minimum size. HiddenRect sits at the left of the header.
 * DeleteRect, EditRect and HeaderContentRect are stacked leftwards from the node's right edge,
 * each computed from those to its right, and TitleRect takes the space left between. All these
 * rectangles are relative to the node's top-left corner, which the drawing code adds. MinWidth and
 * MinHeight read the bound TreeContext, so SetContext must be called before either is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using ValneVio.Abstract_Classes;
using ValneVio.Editor;

namespace ValneVio.WPF.GUI.TreeNamespace
{
    public class TreeStyle
    {
        TreeContext context;
        public TreeStyle()
        {
            // With these margins the smaller of Left and Top, used below as the spacing between
            // items, is 2.
            Columns=1;
            ItemWidth = 200;
            ItemHeaderHeight = 10;
            HeaderContentWidth = 20;
            CornerRadius = 3;
            AutoWidth = false;
            ItemMargin = new Thickness(8, 2, 4, 2);
            SelectedBackground = Color.FromArgb(255, 255, 255, 0);
            SelectedBorderColor = Color.FromArgb(255,180,90,0);
            Background = Color.FromArgb(255, 240, 200, 0);
            BorderColor = Color.FromArgb(255, 121, 0, 0);
        }
        private int columns;
        public int Columns
        {
            get { return columns; }
            set { columns = value; }
        }
        private int itemHeaderHeight;

        public int ItemHeaderHeight
        {
            get { return itemHeaderHeight; }
            set { itemHeaderHeight = value; }
        }

        public int HeaderContentMargin
        {
            // Integer division: the default header height of 10 gives 1.
            get { return ItemHeaderHeight / 8; }
        }


        private int itemWidth;

        public int ItemWidth
        {
            get { return itemWidth; }
            set { itemWidth = value; }
        }
        private int headerContentWidth;

        public int HeaderContentWidth
        {
            get { return headerContentWidth; }
            set { headerContentWidth = value; }
        }

        private bool autoWidth;

        public bool AutoWidth
        {
            get { return autoWidth; }
            set { autoWidth = value; }
        }
        /// <summary>
        /// Optional per-type override for the header content width, keyed by exact runtime type;
        /// null is allowed and means no overrides.
        /// </summary>
        private Dictionary<Type, int> contentWidths;
        public Dictionary<Type, int> ContentWidths
        {
            get { return contentWidths; }
            set { contentWidths = value; }
        }



        private Thickness itemMargin;

        public Thickness ItemMargin
        {
            get { return itemMargin; }
            set { itemMargin = value; }
        }
        private Color background;

        public Color Background
        {
            get { return background; }
            set { background = value; }
        }

        private Color selectedBackground;

        public Color SelectedBackground
        {
            get { return selectedBackground; }
            set { selectedBackground = value; }
        }

        private Color borderColor;

        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; }
        }
        private Color selectedBorderColor;

        public Color SelectedBorderColor
        {
            get { return selectedBorderColor; }
            set { selectedBorderColor = value; }
        }

        private double cornerRadius;

        public double CornerRadius
        {
            get { return cornerRadius; }
            set { cornerRadius = value; }
        }



        public double MinWidth
        {
            get
            {
                int Columns;

                // With AutoWidth the control's ActualWidth is truncated to int and then divided by
                // ItemWidth, with a floor of 1, e.g. 650.7 and 200 give 3. ItemWidth must be
                // non-zero in that case.
                if (AutoWidth)
                {
                    Columns = Math.Max(1, (int)context.UserControl.ActualWidth / ItemWidth);
                }
                else
                {
                    Columns = this.Columns;
                }

                double minSpace = Math.Min(ItemMargin.Left, ItemMargin.Top);
                // Capped by context.Tree.Count: 3 columns with spacing 2 give 3 * (200 + 4) = 612,
                // and a count of 0 gives 0.
                return Math.Min(context.Tree.Count, Columns) * (ItemWidth + minSpace*2);
            }

        }

        public double MinHeight
        {
            get
            {
                int Columns;

                if (AutoWidth)
                {
                    Columns = Math.Max(1, (int)context.UserControl.ActualWidth / ItemWidth);
                }
                else
                {
                    Columns = this.Columns;
                }
                double minSpace = Math.Min(ItemMargin.Left, ItemMargin.Top);
                double rowHeight ;
                double height;
                int index, rows;
                ContentHeight(context.Tree.Root);

                height = 0;
                // Ceiling division, e.g. 5 items in 2 columns give 3 rows; Columns must be
                // non-zero here.
                rows = (context.Tree.Count + Columns - 1) / Columns;
                for (int row = 0; row < rows; ++row)
                {
                    rowHeight = 0;
                    for (int column = 0; column < Columns; ++column)
                    {
                        index = row * Columns + column;

                        // Indices past Root's children end the row early, which covers a short
                        // last row.
                        if (context.Tree.Root.Count <= index)
                            break;

                        var node = context.Tree.Root[index];

                        // Hidden nodes add nothing, so each row is as tall as its tallest visible
                        // child's content.
                        if (!node.IsHidden)
                        {
                            double nodeHeight = ContentHeight(node);
                            if (rowHeight < nodeHeight)
                                rowHeight = nodeHeight;
                        }
                    }
                    // Each row adds the spacing above and below plus one header, truncated to int:
                    // spacing 2, header 10 and content 36 give 50.
                    height += (int)(minSpace*2 + ItemHeaderHeight + rowHeight);
                }

                return height;

            }

        }

        internal TreeContext GetContext()
        {
            return context;
        }

        /// <summary>
        /// Binds the context that MinWidth and MinHeight read.
        /// </summary>
        internal void SetContext(TreeContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// 获得某一节点内容节点头部的内容区域长
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int GetHeaderContentWidth(TreeNode item)
        {
            // Falls back to HeaderContentWidth when there is no dictionary or no entry for the
            // node's exact type; a subclass of a listed type is not matched.
            if (ContentWidths == null)
                return HeaderContentWidth;

            if (!ContentWidths.ContainsKey(item.GetType()))
                return HeaderContentWidth;

            return ContentWidths[item.GetType()];
        }

        /// <summary>
        /// 折叠按钮在Node里的布局
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public Rect HiddenRect(TreeNode item)
        {
            // Nodes that can't be collapsed get an empty rect, and TitleRect checks AllowHidden
            // itself before reserving space.
            if (!item.AllowHidden)
                return new Rect(0, 0, 0, 0);

            double right = WidthOf(item);

            // Uses integer arithmetic on the header height: with a height of 10 this is a square
            // at (1, 1) with side 6.
            return new Rect(
                //左
                ItemHeaderHeight / 6,
                //上
                ItemHeaderHeight / 6,
                //宽
                ItemHeaderHeight * 4 / 6,
                //高
                ItemHeaderHeight * 4 / 6
            );

        }

        public Rect EditRect(TreeNode item)
        {
            if (!item.AllowEdit)
                return new Rect(0, 0, 0, 0);

            // Same right-edge inset as DeleteRect; 10 / 12 is 0 by default.
            double right = WidthOf(item) - ItemHeaderHeight / 12;

            if (item.AllowDelete)
            {
                Rect deleteRect = DeleteRect(item);
                // Moves right past the delete button and mirrors its gap to the edge. With the
                // defaults the delete rect spans 192 to 198 and right is 198, so right becomes
                // 192.
                right -= deleteRect.Width + (right - deleteRect.Right) * 2;
            }


            // Leaves a slot of 8 for a 6-wide button starting 1 in, so by default the edit rect
            // spans 185 to 191.
            right -= ItemHeaderHeight * 8 / 10;

            return new Rect(

                //左
                right + ItemHeaderHeight / 10,
                //上
                ItemHeaderHeight / 5,
                //宽
                ItemHeaderHeight * 6 / 10,
                //高
                ItemHeaderHeight * 6 / 10
                );
        }

        public Rect DeleteRect(TreeNode item)
        {
            if (!item.AllowDelete)
                return new Rect(0, 0, 0, 0);

            // Pinned to the right edge. With the defaults WidthOf gives 198 for a top-level node,
            // so left is 198 - 7 + 1 = 192 and the square of side 6 ends at 198.
            double right = WidthOf(item) - ItemHeaderHeight / 12;

            return new Rect(
                //左
                right - ItemHeaderHeight*7/10+ ItemHeaderHeight / 10, 
                //上
                ItemHeaderHeight / 5,
                //宽
                ItemHeaderHeight * 6 / 10,
                //高
                ItemHeaderHeight * 6 / 10
                );
        }

        public Rect TitleRect(TreeNode item)
        {
            double right = WidthOf(item);
            double left = 0;
            if (item.AllowHidden)
            {
                Rect hiddenRect = HiddenRect(item);
                // Skips the collapse button plus its left gap counted twice: 6 + 2 * 1 = 8 with
                // the defaults.
                left += hiddenRect.Width + (hiddenRect.Left - left) * 2;
            }

            right -= ItemHeaderHeight / 12;

            // Buttons are cut off in the same order and by the same rule as in HeaderContentRect,
            // which this relies on; by default right goes 198, 192, 184.
            if (item.AllowDelete)
            {
                Rect deleteRect = DeleteRect(item);
                right -= deleteRect.Width + (right - deleteRect.Right) * 2;
            }

            if (item.AllowEdit)
            {
                Rect editRect = EditRect(item);
                right -= editRect.Width + (right - editRect.Right) * 2;
            }

            Rect contentRect = HeaderContentRect(item);

            // With the defaults the content rect spans 163 to 183 and right is 184, so subtracting
            // 20 + 2 leaves a title right bound of 162.
            right -= contentRect.Width + (right - contentRect.Right) * 2;

            // Integer-divided before becoming a double, so 1 by default.
            double h = ItemHeaderHeight / 8;
            
            // The default result is x 9, y 2, width 152, height 7. If ItemWidth is too small the
            // width goes negative, and the Rect constructor throws ArgumentException.
            return new Rect(
                //左
                left + h,
                //上
                h*2,
                //宽
                right - left - 2 * h,
                //高
                ItemHeaderHeight - h*3
            );
        }

        public Rect HeaderContentRect(TreeNode item)
        {
            double right = WidthOf(item) - ItemHeaderHeight / 12;

            if (item.AllowDelete)
            {
                Rect deleteRect = DeleteRect(item);
                right -= deleteRect.Width + (right - deleteRect.Right) * 2;
            }

            if (item.AllowEdit)
            {
                Rect editRect = EditRect(item);
                right -= editRect.Width + (right - editRect.Right) * 2;
            }

            // Reserves the content width plus a margin on each side: with the defaults right is
            // 184 and left is 184 - 20 - 2 = 162.
            double left = right - GetHeaderContentWidth(item) - HeaderContentMargin * 2;

            double h = ItemHeaderHeight / 8;
            // The default result is x 163, y 1, width 20, height 8. HeaderContentMargin and h are
            // both ItemHeaderHeight / 8, so the width always equals GetHeaderContentWidth.
            return new Rect(
                //左
                left + h,
                //上
                h,
                //宽
                right - left - 2 * h,
                //高
                ItemHeaderHeight - h*2
            );
        }

        public double ContentHeight(TreeNode item)
        {
            Thickness Margin = ItemMargin;
            int ItemWidth = this.ItemWidth;
            int ItemHeaderHeight = this.ItemHeaderHeight;
            
            // Collapsed nodes show only their header, so their content height is 0.
            if (item.IsHidden)
                return 0;

            // Each unit of TotalVisibleCount takes a header plus top and bottom margin: 3 * (10 +
            // 2 + 2) = 42 by default.
            return item.TotalVisibleCount * (ItemHeaderHeight + Margin.Top + Margin.Bottom);

        }

        private double WidthOf(TreeNode item)
        {
            // Starts from ItemWidth less the smaller of Top and Left, which is 198 by default.
            int width = ItemWidth - (int)Math.Min(ItemMargin.Top, ItemMargin.Left);
            TreeNode tempItem;
            // The loop starts at the grandparent, so item.ParentNode must not be null. It
            // subtracts Left + Right (12 by default) for each non-null ancestor from there upward,
            // the same per-level inset DrawChildren applies.
            for (tempItem = item.ParentNode.ParentNode; tempItem != null; tempItem = tempItem.ParentNode)
            {
                width -= (int)(ItemMargin.Left + ItemMargin.Right);
            }

            return width;
        }

    }
}
