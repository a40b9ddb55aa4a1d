/*
 * Keeps a tree of TreeNode objects under a hidden root and turns node-level notifications into
 * tree-level NodeChanged, NodeAdded and NodeRemoved. Structural calls go straight to the root.
 * Whenever a node reports an added or removed child, the handlers hook or unhook that child and
 * its whole subtree and set or clear its parent tree, so events from any depth reach this object.
 * AllowedStructure keeps a copy of the given type lists, each with TreeNode put first.
 */
using System;
using System.Collections.Generic;

namespace ValneVio.Abstract_Classes
{
    public class Tree
    {
        public delegate void DChanged(TreeNode node);
        public delegate void DNodeAdded(TreeNode node);
        public delegate void DNodeRemoved(TreeNode node);
        public DChanged NodeChanged;
        public DNodeAdded NodeAdded;
        public DNodeRemoved NodeRemoved;

        private TreeNode root = new TreeNode();
        private List<Type>[] allowedStructure = new List<Type>[] { };

        public Tree()
        {
            AddNodeEvents(root);
            // The default structure is one list holding TreeNode 100 times, which the setter
            // extends to 101 entries.
            int maxNodes = 100;
            List<Type>[] structure = new List<Type>[] { new List<Type>() { } };
            for (int i = 0; i < maxNodes; i++)
            {
                structure[0].Add(typeof(TreeNode));
            }
            AllowedStructure = structure;
        }

        public TreeNode Root { get => root; }
        internal List<Type>[] GetAllowedTypeLists()
        {
            return allowedStructure;
        }
        public List<Type>[] AllowedStructure
        {
            set
            {
                // Copies each incoming list, so later changes to the caller's lists do not reach
                // the tree, then inserts TreeNode at index 0 of every copy.
                allowedStructure = new List<Type>[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    List<Type> tyr = value[i];
                    List<Type> ty = new List<Type>();
                    foreach (Type item in tyr)
                    {
                        ty.Add(item);
                    }
                    ty.Insert(0, typeof(TreeNode));
                    allowedStructure[i] = ty;
                }
            }
        }
        public int Count { get => root.Count; }
        public IEnumerable<TreeNode> Nodes { get => root.Nodes; }
        public IEnumerable<TreeNode> AllNodes
        {
            get
            {
                {
                    // Non-recursive pre-order walk. path is a stack of child indices, and the
                    // initial 0 is popped when climbing out of the root; the walk ends once that
                    // climb gives a null ParentNode. For a root with children A (holding A1) and
                    // B, it yields A, A1, B.
                    TreeNode activeNode = root;
                    List<int> path = new List<int>() { 0 };
                    int acc = 0;

                    while (activeNode != null)
                    {
                        // All children of activeNode are visited: pop the index it had in its
                        // parent, climb up, and continue at the next sibling.
                        if (acc >= activeNode.Count)
                        {
                            acc = path[path.Count - 1]; path.RemoveAt(path.Count - 1);
                            activeNode = activeNode.ParentNode;
                            acc++;
                        }
                        else
                        {
                            path.Add(acc);
                            activeNode = activeNode[acc];
                            acc = 0;
                            yield return activeNode;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds each node in the array to the root, in order.
        /// </summary>
        public TreeNode[] InitNodes
        {
            set
            {
                foreach (TreeNode item in value)
                {
                    Add(item);
                }
            }
        }

        public virtual void Add(TreeNode node)
        {
            root.Add(node);
        }
        public virtual void Insert(int index, TreeNode node)
        {
            root.Insert(index, node);
        }
        public virtual void Remove(TreeNode node)
        {
            // Direct children are tried first; otherwise each node in the walk is asked to drop
            // node as its child, stopping at the first that succeeds. Returning at once keeps the
            // walk from running on after the tree changed.
            if (root.Remove(node)) return;
            foreach (TreeNode itm in AllNodes)
            {
                if (itm.Remove(node)) return;
            }
        }
        public virtual void Remove(List<TreeNode> nodes)
        {
            root.Remove(nodes);
        }
        public virtual void Clear()
        {
            root.Clear();
        }
        public bool IsAllowedToAdd(TreeNode node)
        {
            return root.IsAllowedToAdd(node);
        }

        /// <summary>
        /// Attached to the root and, through NodeAdded, to every node that later joins, so newly
        /// added subtrees are hooked as well.
        /// </summary>
        private void AddNodeEvents(TreeNode item)
        {
            item.Changed += SubNode_Changed;
            item.NodeAdded += AddNodeEvents;
            item.NodeRemoved += RemoveNodeEvents;
            item.SetParentTree(this);
            // Descendants get the parent tree set and their events hooked as well.
            foreach (TreeNode sub in item.AllNodes)
            {
                sub.Changed += SubNode_Changed;
                sub.NodeAdded += AddNodeEvents;
                sub.NodeRemoved += RemoveNodeEvents;
                sub.SetParentTree(this);
            }
            if (NodeAdded != null) NodeAdded(item);
        }
        /// <summary>
        /// Mirrors AddNodeEvents for a subtree leaving the tree: it unhooks every node and clears
        /// its parent tree before raising NodeRemoved.
        /// </summary>
        private void RemoveNodeEvents(TreeNode item)
        {
            item.Changed -= SubNode_Changed;
            item.NodeAdded -= AddNodeEvents;
            item.NodeRemoved -= RemoveNodeEvents;
            item.SetParentTree(null);
            foreach (TreeNode sub in item.AllNodes)
            {
                sub.Changed -= SubNode_Changed;
                sub.NodeAdded -= AddNodeEvents;
                sub.NodeRemoved -= RemoveNodeEvents;
                sub.SetParentTree(null);
            }
            if (NodeRemoved != null) NodeRemoved(item);
        }
        private void SubNode_Changed(TreeNode node)
        {
            if (NodeChanged != null) NodeChanged(node);
        }
    }
}
