/*
 * Keeps the ordered list of selected tree nodes for a TreeContext and reports changes through
 * Context.SelectionChanged. Select refuses a node that Contains, or is Contained by, a node
 * already selected, and the list overload applies the same test in list order. SelectedAll takes
 * every node whose Count is zero without that test. The first entry has a special role:
 * SelectedFirst and this[0] return it, and reselecting an existing node moves it there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValneVio.Abstract_Classes;
using ValneVio.Editor;

namespace ValneVio.WPF.GUI.TreeNamespace
{
    public class TreeSelection : Selection<TreeContext, TreeEditor,TreeSelection, TreeTool, TreeSubTool>
    {
        /// <summary>
        /// Order matters here: index 0 is what SelectedFirst and this[0] return.
        /// </summary>
        List<TreeNode> selected = new List<TreeNode>();

        public TreeSelection(TreeContext context)
            : base(context)
        {
        }

        /// <summary>
        /// 选中数量
        /// </summary>
        /// <value>
        /// 大于等于0
        /// </value>
        public int SelectedCount
        {
            get { return selected.Count; }
        }

        /// <summary>
        /// 遍历选中的元素
        /// </summary>
        public IEnumerable<TreeNode> Selected
        {
            get
            {
                // Yields from the live list, so changing the selection while a caller is still
                // enumerating throws InvalidOperationException from the list enumerator.
                foreach (TreeNode node in selected)
                {
                    yield return node;
                }
            }
        }


        public TreeNode SelectedFirst
        {
            get
            {
                // Returns null rather than throwing when nothing is selected.
                if (selected.Count == 0)
                    return null;
                return selected[0];
            }
        }

        /// <summary>
        /// 选取序号为index的元素
        /// </summary>
        public TreeNode this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException for an index outside 0 to SelectedCount - 1.
                return selected[index];
            }

        }

        public bool IsSelected(TreeNode item)
        {
            return selected.Contains(item);
        }

        /// <summary>
        /// 置位选中元素
        /// </summary>
        public bool Select(TreeNode item)
        {
            // Reselecting moves the node to the front instead of adding a duplicate; this path
            // returns true without calling SelectionChanged.
            if (selected.Contains(item))
            {
                selected.Remove(item);
                selected.Insert(0, item);
                return true;
            }

            // A node related by Contains in either direction to any selected node is rejected with
            // false, and the selection stays unchanged.
            foreach (TreeNode node in selected)
            {
                if (item.Contains(node) || node.Contains(item))
                {
                    return false;
                }
            }

            // New nodes go to the end, so only reselection changes which node is first.
            selected.Add(item);
            Context.SelectionChanged(this);
            return true;
        }

        public bool Select(List<TreeNode> items)
        {
            // Replaces the whole selection: duplicates are skipped and, when two items conflict
            // under Contains, the earlier one in the list wins. Always returns true and notifies
            // once, even if no item was accepted.
            selected.Clear();
            foreach (var item in items)
            {
                if (!selected.Contains(item))
                {
                    bool ok = true;
                    foreach (var node in selected)
                    {
                        if (item.Contains(node) || node.Contains(item))
                        {
                            ok = false;
                            break;
                        }
                    }

                    if (ok)
                        selected.Add(item);
                }
            }

            Context.SelectionChanged(this);
            return true;
        }


        public void SelectedAll()
        {
            selected.Clear();
            foreach (var node in Context.Tree.AllNodes)
            {
                // Only nodes whose Count is zero are taken.
                if (node.Count == 0)
                    selected.Add(node);
            }

            Context.SelectionChanged(this);

        }

        /// <summary>
        /// 置位未选中元素
        /// </summary>
        public bool Unselect(TreeNode item)
        {
            // Nothing changes and no notification is sent when the node isn't selected.
            if (!selected.Contains(item))
                return false;

            selected.Remove(item);
            Context.SelectionChanged(this);
            return true;
        }


        public void UnselectAll()
        {
            // Notifies even when the selection was already empty.
            selected.Clear();
            Context.SelectionChanged(this);
        }


    }
}
