/*
 * Pairs a TreeActionType with the TreeNode it concerns. It holds only these two values, and either
 * one can be replaced after construction.
 */
using System;
using System.Windows;
using ValneVio.Abstract_Classes;

namespace ValneVio.WPF.GUI.TreeNamespace
{
    public class TreeAction
    {

        TreeActionType type;

        public TreeActionType Type
        {
            get { return type; }
            set { type = value; }
        }

        TreeNode treeItem;

        public TreeNode TreeItem
        {
            get { return treeItem; }
            set { treeItem = value; }
        }

        public TreeAction(TreeActionType type, TreeNode item)
        {
            this.Type = type;
            this.TreeItem = item;
        }
    }

}
