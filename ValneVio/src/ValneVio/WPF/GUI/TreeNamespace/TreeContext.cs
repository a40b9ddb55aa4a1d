/*
 * Holds a tree, its style and its host control, and works out where nodes sit on screen. Top-level
 * nodes are laid out in a grid of columns, and each node's children are stacked below its header
 * inside its box. TreeNodeOnMouse maps a mouse point to the deepest node under it, and RectOfNode
 * maps a node back to its rectangle. Both walk the same layout, so a change to the spacing in one
 * must be matched in the other.
 */
using ValneVio.Editor;
using System;
using System.Windows;
using ValneVio.Abstract_Classes;

namespace ValneVio.WPF.GUI.TreeNamespace
{
    public class TreeContext : Context<TreeContext, TreeEditor, TreeSelection, TreeTool, TreeSubTool>
    {
        Tree tree;


        public Tree Tree
        {
            get { return tree; }
        }

        TreeStyle style;

        public TreeStyle Style
        {
            get { return style; }
        }

        TreeUC userControl;

        public TreeUC UserControl
        {
            get { return userControl; }
        }

        public TreeContext(Tree tree, TreeStyle style, TreeUC userControl) : base(new Type[] { typeof(TreeAction), typeof(TreeNode), typeof(Tree), typeof(TreeSelection) })
        {
            this.tree = tree;
            this.style = style;
            this.userControl = userControl;

            style.SetContext(this);

            this.selection = new TreeSelection(this);
        }

        public bool TreeNodeOnMouse(out TreeNode foundItem, out Vector diffVect, Point mousePos)
        {
            // The smaller of the left and top margins is used as one uniform gap around the
            // top-level boxes.
            double boundsInMarginLeft = Math.Min(Style.ItemMargin.Left, Style.ItemMargin.Top);

            int headerHeight = Style.ItemHeaderHeight;

            int itemWidth = Style.ItemWidth;

            TreeNode parent = Tree.Root;

            int columnCount;
            // With AutoWidth, the column count is the number of whole item widths that fit the
            // control's width, and at least one: a width of 350 with ItemWidth 100 gives 3.
            // Otherwise Style.Columns is used.
            if (Style.AutoWidth)
            {
                columnCount = Math.Max(1, (int)UserControl.ActualWidth / itemWidth);
            }
            else
            {
                columnCount = Style.Columns;
            }

            double maxYForRow = 0;

            int yAdd = (int)boundsInMarginLeft;

            int index = 0;
            foreach (TreeNode node in parent.Nodes)
            {
                // At the first node of each row, the row height is taken from the tallest node in
                // that row. Each node counts as TotalVisibleCount slots of header plus two gaps,
                // and a hidden node counts as 0. For example, with gap 4 and header 20, a node
                // with 3 visible gives 3 * 28 = 84, so the row's boxes are 20 + 84 = 104 high.
                if (index % columnCount == 0)
                {
                    maxYForRow = 0;
                    for (int i = index; ((i < (index + columnCount)) && (i < parent.Count)); i++)
                    {
                        double itemHeight = parent[i].TotalVisibleCount * (boundsInMarginLeft * 2 + headerHeight);

                        if (parent[i].IsHidden)
                            itemHeight = 0;



                        if (maxYForRow < itemHeight)
                            maxYForRow = itemHeight;
                    }
                }

                int columnIndex = index % columnCount;
                // With gap 4 and ItemWidth 100, column 2 starts at x = 4 + 108 * 2 = 220.
                double xAdd = boundsInMarginLeft + (itemWidth + boundsInMarginLeft * 2) * columnIndex;

                double height = headerHeight + maxYForRow;

                TreeNode foundItem2 = null;

                Vector diff = new Vector(0, 0);

                if (TreeNodeOnMouse(ref foundItem2, ref diff, mousePos, node, new Rect(xAdd, yAdd, itemWidth, height)))
                {
                    foundItem = foundItem2;
                    diffVect = diff;
                    return true;
                }

                // After the last column of a row, y moves down by the row height plus two gaps:
                // 104 + 8 = 112.
                if (((index + 1) % columnCount) == 0)
                {
                    yAdd += (int)(height + boundsInMarginLeft * 2);
                }

                index += 1;
            }

            // A point over no box returns false, with a null node and a zero offset.
            foundItem = null;
            diffVect = new Vector(0, 0);
            return false;
        }
        /// <summary>
        /// Checks this node's box, then its children stacked below its header. A hit in a child
        /// overwrites foundItem and diffVect, so the deepest hit wins, and diffVect is the point's
        /// offset from that node's top-left corner. Returns true when the node or any descendant is
        /// hit; the search stops at the first child that reports a hit.
        /// </summary>
        public bool TreeNodeOnMouse(ref TreeNode foundItem, ref Vector diffVect, Point mousePos, TreeNode parent, Rect area)
        {
            bool returnValue = false;

            if ((area.Left <= mousePos.X) && (mousePos.X <= area.Right) && (area.Top <= mousePos.Y) && (mousePos.Y <= area.Bottom))
            {
                foundItem = parent;
                diffVect = mousePos - area.TopLeft;

                returnValue = true;
            }

            // Children of a hidden node are not searched, although the node itself can still be
            // hit.
            if (parent.IsHidden)
                return returnValue;


            // Children start below the header plus the top margin. Each child takes its content
            // height plus the header and both vertical margins, and its box is inset by the
            // margins on every side. The width comes from Style.ItemWidth, not from area.
            int yAdd = (int)(area.Y + Style.ItemHeaderHeight + Style.ItemMargin.Top);

            int width = Style.ItemWidth;

            int inMarginLeft = Style.ItemHeaderHeight;

            foreach (TreeNode node in parent.Nodes)
            {
                double treeNodeHeight = Style.ContentHeight(node) + inMarginLeft + Style.ItemMargin.Top + Style.ItemMargin.Bottom;

                if (TreeNodeOnMouse(ref foundItem, ref diffVect, mousePos,
                                                                        node,
                                                                        new Rect(area.X + Style.ItemMargin.Left,
                                                                                    yAdd,
                                                                                    width - Style.ItemMargin.Left - Style.ItemMargin.Right,
                                                                                    treeNodeHeight - Style.ItemMargin.Top - Style.ItemMargin.Bottom)))
                {
                    returnValue = true;
                    break;
                }

                yAdd += (int)treeNodeHeight;
            }

            return returnValue;
        }



        /// <summary>
        /// Repeats TreeNodeOnMouse's top-level layout to find the box of a top-level node, or
        /// descends into the top-level node for which node.HasParent is true. Returns an empty Rect
        /// at (0,0) when no top-level node matches.
        /// </summary>
        public Rect RectOfNode(TreeNode node)
        {
            int x;

            double boundsInMarginLeft = Math.Min(Style.ItemMargin.Left, Style.ItemMargin.Top);

            int inMarginLeft = Style.ItemHeaderHeight;

            int itemWidth = Style.ItemWidth;

            TreeNode parent = Tree.Root;
            int columnCount;
            if (Style.AutoWidth)
            {
                x = (int)this.UserControl.ActualWidth;

                columnCount = Math.Max(1, x / itemWidth);
            }
            else
            {
                columnCount = Style.Columns;
            }
            double maxYForRow = 0;

            int yAdd = (int)boundsInMarginLeft;

            int index = 0;
            foreach (TreeNode item in parent.Nodes)
            {
                if (index % columnCount == 0)
                {
                    maxYForRow = 0;
                    for (int i = index; ((i < (index + columnCount)) && (i < parent.Count)); i++)
                    {
                        double itemHeight = parent[i].TotalVisibleCount * (boundsInMarginLeft * 2 + inMarginLeft);

                        if (parent[i].IsHidden)
                            itemHeight = 0;

                        if (maxYForRow < itemHeight)
                            maxYForRow = itemHeight;
                    }
                }

                int columnIndex = index % columnCount;
                double xAdd = boundsInMarginLeft + (itemWidth + boundsInMarginLeft * 2) * columnIndex;

                double height = inMarginLeft + maxYForRow;

                if (node == item)
                {
                    return new Rect(xAdd, yAdd, itemWidth, height);
                }
                if (node.HasParent(item))
                {
                    return ViewRecFindItem(node, item, new Rect(xAdd, yAdd, itemWidth, height));
                }

                if (((index + 1) % columnCount) == 0)
                {
                    yAdd += (int)(height + boundsInMarginLeft * 2);
                }

                index += 1;
            }

            return new Rect(0, 0, 0, 0);
        }
        /// <summary>
        /// Walks the children the same way as the recursive TreeNodeOnMouse. A deeper level gets a
        /// rect relative to this area, and its result is shifted back by area.X and area.Y to give
        /// the absolute position. Returns an empty Rect when no child equals searched and
        /// searched.HasParent is true for none of them.
        /// </summary>
        private Rect ViewRecFindItem(TreeNode searched, TreeNode parent, Rect area)
        {
            int yAdd = (int)(area.Y + Style.ItemHeaderHeight + Style.ItemMargin.Top);

            int width = Style.ItemWidth;

            int inMarginLeft = Style.ItemHeaderHeight;

            foreach (TreeNode node in parent.Nodes)
            {
                double treeNodeHeight = Style.ContentHeight(node) + inMarginLeft + Style.ItemMargin.Top + Style.ItemMargin.Bottom;

                if (searched == node)
                {
                    return new Rect(area.X + Style.ItemMargin.Left, yAdd, width - Style.ItemMargin.Left - Style.ItemMargin.Right, treeNodeHeight - Style.ItemMargin.Top - Style.ItemMargin.Bottom);
                }
                else
                {
                    if (searched.HasParent(node))
                    {
                        var rec = ViewRecFindItem(searched, node, new Rect(Style.ItemMargin.Left, yAdd - area.Y, width - Style.ItemMargin.Left - Style.ItemMargin.Right, treeNodeHeight - Style.ItemMargin.Top - Style.ItemMargin.Bottom));
                        rec.X += area.X;
                        rec.Y += area.Y;

                        return rec;
                    }
                }

                yAdd += (int)treeNodeHeight;
            }

            return new Rect(0, 0, 0, 0);
        }


    }
}
