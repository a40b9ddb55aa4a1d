/*
 * Paints a tree as a grid of top-level node boxes, where each box draws its children stacked
 * inside it, with header buttons and titles placed by TreeStyle. Draw starts at the root. DrawRoot
 * sizes each grid row by its tallest visible child and calls DrawNode, which paints the box and
 * header through DrawBorderRectangle and then recurses through DrawChildren unless the node is
 * collapsed. The style rectangles are node-relative, so each is shifted by the box's position
 * before use. The context's selection picks the colours, and a left press is passed to the base
 * and reported as not handled.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using ValneVio.Abstract_Classes;
using ValneVio.Editor;

namespace ValneVio.WPF.GUI.TreeNamespace
{
    public class TreeSubTool : SubTool<TreeContext, TreeEditor, TreeSelection, TreeTool, TreeSubTool>
    {
        public TreeSubTool(TreeEditor editor)
            : base(editor)
        {
        }



        public override bool LeftMouseDown(Point mousePos, bool ctrlIsDown, bool altIsDown, bool shiftIsDown)
        {

            // Always reports the press as not handled once the base has seen it, so TreeTool,
            // which tests an instance of this class first, falls through to its click sub-tool.
            base.LeftMouseDown(mousePos, ctrlIsDown, altIsDown, shiftIsDown);
            return false;
        }



        public override void Draw(DrawingContext dc)
        {
            // The tree is drawn first, so whatever base.Draw paints lands on top of it.
            DrawRoot(dc, editor.Context.Tree.Root);
            base.Draw( dc);
        }

        public void DrawRoot(DrawingContext dc, TreeNode root)
        {
            int i, j;

            double minSpace;


            minSpace = Math.Min(context.Style.ItemMargin.Left, context.Style.ItemMargin.Top);

            int ItemHeaderHeight = context.Style.ItemHeaderHeight;
            int ItemWidth = context.Style.ItemWidth;
            int Columns;

            // Same column rule as TreeStyle.MinWidth; with AutoWidth off, a Columns of 0 makes the
            // modulo below throw DivideByZeroException.
            if (context.Style.AutoWidth)
            {
                Columns = Math.Max(1, (int)context.UserControl.ActualWidth / ItemWidth);
            }
            else
            {
                Columns = context.Style.Columns;
            }

            double rowHeight = 0;
            int top = (int)minSpace;
            int index = 0;

            double tempHeight;
            int rowIndex;
            double nodeLeft;
            double nodeHeight;
            foreach (var node in root.Nodes)
            {
                // At the first item of each row, measure the tallest item in that row so that
                // every box in the row gets the same height.
                if (index % Columns == 0)
                {
                    rowHeight = 0;
                    for (i = index; i < index + Columns && i < root.Count; ++i)
                    {
                        // Each visible unit takes a header plus twice the spacing, 14 by default.
                        // This equals ContentHeight's per-unit height only while margin Top and
                        // Bottom both equal the spacing, as they do by default.
                        tempHeight = root[i].TotalVisibleCount * (minSpace * 2 + ItemHeaderHeight);

                        if (root[i].IsHidden)
                            tempHeight = 0;

                        if (rowHeight < tempHeight)
                            rowHeight = tempHeight;
                    }
                }

                rowIndex = index % Columns;

                // For column 2 with the defaults: 2 + (200 + 4) * 2 = 410.
                nodeLeft = minSpace + (ItemWidth + minSpace * 2) * rowIndex;
                nodeHeight = ItemHeaderHeight + rowHeight;

                DrawNode(dc, node, new Rect(nodeLeft, top, ItemWidth, nodeHeight));

                // Move down only after the last column of a row, by the row's box height plus
                // spacing, truncated to int.
                if ((index + 1) % Columns == 0)
                {
                    top += (int)(nodeHeight + minSpace*2);
                }

                ++index;

            }


        }


        public void DrawChildren(DrawingContext dc, TreeNode parent, Rect area)
        {
            int top;
            double height;
            Thickness margin;
            double width;

            int ItemHeaderHeight;

            margin = context.Style.ItemMargin;

            width = area.Width;
            ItemHeaderHeight = context.Style.ItemHeaderHeight;

            top = (int)area.Y;
            foreach (TreeNode node in parent.Nodes)
            {
                // A child's slot is its content plus a header plus both vertical margins.
                height = context.Style.ContentHeight(node) + ItemHeaderHeight + margin.Top + margin.Bottom;

                // The box is inset by Left and Right but starts at the slot top, so Top and Bottom
                // together form a gap below each child. Width shrinks by 12 per level by default.
                DrawNode(dc, node, new Rect(area.X + margin.Left, top, width - margin.Left - margin.Right, height - margin.Top - margin.Bottom));

                top += (int)(height);
            }
        }


        private void DrawNode(DrawingContext dc, TreeNode node, Rect area)
        {
            int ItemHeaderHeight = context.Style.ItemHeaderHeight;

            // The background is painted first so the children drawn after it appear over it.
            DrawBorderRectangle(dc, node, area);


            if (!node.IsHidden)
            {
                // Children start just under the header; collapsed nodes show only their header.
                DrawChildren(dc, node, new Rect(area.X, area.Y + ItemHeaderHeight, area.Width, area.Height));
            }

            Rect contentRect = context.Style.HeaderContentRect(node);

            // The user control draws the node's formatted text last, inside the header content
            // rect.
            context.UserControl.FormattedTextDrawCall(node, dc, new Rect(area.X + contentRect.X, area.Y + contentRect.Y, contentRect.Width, contentRect.Height));
        }

        private void DrawBorderRectangle(DrawingContext dc, TreeNode node, Rect area)
        {
            Brush backColor;
            Brush foreColor;
            Pen pen;

            if (context.Selection.IsSelected(node))
            {
                backColor = new SolidColorBrush(context.Style.SelectedBackground);
                foreColor = new SolidColorBrush(context.Style.SelectedBorderColor);
                pen = new Pen(new SolidColorBrush(context.Style.SelectedBorderColor), 0.75);

                // In a drag preview, node.RootNode is a DragSelectionNode and the fill becomes
                // SelectedBackground at half alpha. Color is a struct, so changing A leaves the
                // style's colour untouched.
                if (node.RootNode is DragSelectionNode)
                {
                    Color color = context.Style.SelectedBackground;
                    color.A = 127;
                    backColor = new SolidColorBrush(color);

                }
            }
            else
            {
                backColor = new SolidColorBrush(context.Style.Background);
                pen = new Pen(new SolidColorBrush(context.Style.BorderColor), 0.75);
                // Button glyphs use SelectedBorderColor even when the node is unselected; only the
                // pen and fill change.
                foreColor = new SolidColorBrush(context.Style.SelectedBorderColor);

                if (node.RootNode is DragSelectionNode)
                {
                    Color color = context.Style.SelectedBackground;
                    // An unselected node in a drag preview gets an even fainter fill, alpha 50.
                    color.A = 50;
                    backColor = new SolidColorBrush(color);
                }
            }


            DrawBackgroundRectangle(dc, node, backColor, pen, area);

            if (node.AllowHidden)
            {
                Rect hiddenRect = context.Style.HiddenRect(node);
                // Style rects are node-relative, so each is shifted by the box's corner.
                hiddenRect.X += area.X;
                hiddenRect.Y += area.Y;

                DrawHiddenRect(dc, pen, foreColor, node, hiddenRect);
            }

            if (node.AllowEdit)
            {
                Rect editRect = context.Style.EditRect(node);
                editRect.X += area.X;
                editRect.Y += area.Y;

                DrawEditRect(dc, pen, foreColor, node, editRect);
            }
            if (node.AllowDelete)
            {
                Rect deleteRect = context.Style.DeleteRect(node);
                deleteRect.X += area.X;
                deleteRect.Y += area.Y;

                DrawDeleteRect(dc, pen, foreColor, node, deleteRect);
            }



            Rect titleRect = context.Style.TitleRect(node);
            titleRect.X += area.X;
            titleRect.Y += area.Y;

            // Titles are always black, whatever the selection state.
            DrawTitle(dc, new SolidColorBrush(Colors.Black), node, titleRect);

            Rect contentRect = context.Style.HeaderContentRect(node);
            contentRect.X += area.X;
            contentRect.Y += area.Y;

            // The node draws itself into the header content rect, with an empty rect as the second
            // area.
            node.Draw(dc, contentRect, new Rect(0, 0, 0, 0));
        }

        protected virtual void DrawBackgroundRectangle(DrawingContext dc, TreeNode node, Brush background, Pen borderPen, Rect area)
        {
            WPFUtils.DrawRectangle(dc, background, borderPen, area, context.Style.CornerRadius);
        }

        private void DrawHiddenRect(DrawingContext dc, Pen endPen, Brush endBrush, TreeNode node, Rect rect)
        {
            // Draws a circle outline around a filled triangle that points down. For a collapsed
            // node the triangle is turned -90 degrees about the centre, and since WPF angles are
            // clockwise-positive it then points right.
            dc.DrawEllipse(null, endPen, new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2), rect.Width / 2, rect.Height / 2);

            PathFigure pathFigure = new PathFigure();

            pathFigure.StartPoint = new Point(rect.Left + rect.Width / 4, rect.Top + rect.Height / 3);


            pathFigure.Segments.Add(new LineSegment(new Point(rect.Left + rect.Width * 3 / 4, rect.Top + rect.Height / 3), true));
            pathFigure.Segments.Add(new LineSegment(new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height * 3 / 4), true));
            pathFigure.Segments.Add(new LineSegment(new Point(rect.Left + rect.Width / 4, rect.Top + rect.Height / 3), true));

            PathGeometry pathGeometry = new PathGeometry(new[] { pathFigure });
            if (node.IsHidden)
            {
                pathGeometry.Transform = new RotateTransform(-90, rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
            }

            dc.DrawGeometry(endBrush, null, pathGeometry);

        }

        private void DrawEditRect(DrawingContext dc, Pen endPen, Brush endBrush, TreeNode node, Rect rect)
        {
            PathFigure pathFigure;

            Vector delta1, delta2;
            // A box two thirds the size, centred in rect, bounds the glyph.
            Rect tempRect = new Rect(rect.X + rect.Width / 6, rect.Y + +rect.Height / 6, rect.Width * 2 / 3, rect.Height * 2 / 3);

            delta1 = new Vector(rect.Width / 5, 0);
            delta2 = new Vector(0, rect.Height / 5);

            pathFigure = new PathFigure();


            // A filled slanted bar from the inner box's bottom-left to its top-right, with a line
            // under it along rect's bottom edge.
            pathFigure.StartPoint = tempRect.BottomLeft;

            pathFigure.Segments.Add(new LineSegment(tempRect.BottomLeft - delta2, true));
            pathFigure.Segments.Add(new LineSegment(tempRect.TopRight - delta1, true));
            pathFigure.Segments.Add(new LineSegment(tempRect.TopRight + delta2, true));
            pathFigure.Segments.Add(new LineSegment(tempRect.BottomLeft + delta1, true));
            pathFigure.Segments.Add(new LineSegment(tempRect.BottomLeft, true));

            PathGeometry pathGeometry = new PathGeometry(new[] { pathFigure });
            dc.DrawGeometry(endBrush, null, pathGeometry);
            dc.DrawLine(endPen, new Point(tempRect.Left, rect.Bottom), new Point(tempRect.Right, rect.Bottom));
        }


        private void DrawDeleteRect(DrawingContext dc, Pen endPen, Brush endBrush, TreeNode node, Rect rect)
        {
            PathFigure pathFigure;

            Vector delta1, delta2;
            // The inner box is inset by a tenth on each side, and the two filled bars below run
            // corner to corner across it, forming an X.
            Rect tempRect = new Rect(rect.X + rect.Width / 10, rect.Y + rect.Height / 10, rect.Width * 4 / 5, rect.Height * 4 / 5);

            delta2 = new Vector(rect.Width / 8, 0);
            delta1 = new Vector(0, rect.Height / 8);

            pathFigure = new PathFigure();
            pathFigure.StartPoint = tempRect.BottomLeft - delta1;
            pathFigure.Segments.Add(new LineSegment(tempRect.TopRight - delta2, true));
            pathFigure.Segments.Add(new LineSegment(tempRect.TopRight + delta1, true));

            pathFigure.Segments.Add(new LineSegment(tempRect.BottomLeft + delta2, true));
            pathFigure.Segments.Add(new LineSegment(tempRect.BottomLeft - delta1, true));

            PathGeometry pathGeometry = new PathGeometry(new[] { pathFigure });
            dc.DrawGeometry(endBrush, null, pathGeometry);

            // Second bar, from top-left to bottom-right, built as its own figure and geometry.
            pathFigure = new PathFigure();

            pathFigure.StartPoint = tempRect.TopLeft + delta1;


            pathFigure.Segments.Add(new LineSegment(tempRect.BottomRight - delta2, true));
            pathFigure.Segments.Add(new LineSegment(tempRect.BottomRight - delta1, true));


            pathFigure.Segments.Add(new LineSegment(tempRect.TopLeft + delta2, true));
            pathFigure.Segments.Add(new LineSegment(tempRect.TopLeft + delta1, true));

            pathGeometry = new PathGeometry(new[] { pathFigure });
            dc.DrawGeometry(endBrush, null, pathGeometry);

        }

        private void DrawTitle(DrawingContext dc, Brush brush, TreeNode node, Rect rect)
        {
            // The font size is 9/14 of the title rect height, which is 4.5 for the default height
            // of 7.
            FormattedText formattedText = new FormattedText(node.Title, System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight, new Typeface(Properties.Settings.Default.LabelTextFontFamily), rect.Height * 9 / 14, brush);

            // Clips to the title rect so long titles are cut at its edges; PushClip and Pop must
            // stay paired.
            dc.PushClip(new RectangleGeometry(rect));
            dc.DrawText(formattedText, rect.TopLeft);
            dc.Pop();
        }
    }
}
