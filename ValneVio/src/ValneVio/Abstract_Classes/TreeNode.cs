/*
 * Keeps an ordered tree in which each node owns a private child list and a back-link to its
 * parent. Add, Insert, Remove, Clear, the indexer and InitNodes update both sides together, then
 * raise NodeAdded or NodeRemoved and Changed on the node whose list changed. When a node has a
 * ParentTree, it accepts a child only if a type path from the root, through this node and down to
 * a leaf of the child, fits as a prefix of one of the tree's allowed type lists. If a direct add
 * fails, Add asks for a placeholder node of a fitting type and nests the new node inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ValneVio.Abstract_Classes
{
    public class TreeNode
    {

        // 객체 입장에서 내가 자식을 변경할 경우 발생하는 이벤트 핸들러
        public delegate void DChanged(TreeNode node);
        /// <summary>
        /// Fired on the node itself after its Title, a flag or its child list changes; these are
        /// public delegate fields, so assigning with = replaces any earlier handler instead of
        /// adding one.
        /// </summary>
        public DChanged Changed;

        // 객체 입장에서 내가 어떤 자식을 추가했을 때 발생하는 이벤트 핸들러
        public delegate void DNodeAdded(TreeNode node);
        /// <summary>
        /// Raised on the parent with the child as argument, after the child is in the list and its
        /// parentNode already points here.
        /// </summary>
        public DNodeAdded NodeAdded;

        // 객체 입장에서 내가 어떤 자식을 삭제했을 떄 발생하는 이벤트 핸들러
        public delegate void DNodeRemoved(TreeNode node);
        /// <summary>
        /// Raised on the parent with the removed child as argument; in every caller here it fires
        /// before the child's parentNode is cleared, so handlers still see the old parent.
        /// </summary>
        public DNodeRemoved NodeRemoved;

        // Nodes dropping conditions
        public TreeNode()
        {
            // Only AllowMoving starts true; AllowEdit, AllowDelete, AllowHidden and IsHidden start
            // false.
            AllowMoving = true;
        }

        private string title = string.Empty;
        public virtual string Title
        {
            get { return title; }
            set
            {
                title = value;

                if (Changed != null)
                    Changed(this);
            }
        }

        private bool allowMoving;
        /// <summary>
        /// Unlike the other flags, setting AllowMoving raises no Changed event.
        /// </summary>
        public virtual bool AllowMoving
        {
            get { return allowMoving; }
            set
            {
                allowMoving = value;
            }
        }

        private bool allowEdit;
        public virtual bool AllowEdit
        {
            get { return allowEdit; }
            set
            {
                allowEdit = value;

                if (Changed != null)
                    Changed(this);
            }
        }

        private bool allowDelete;
        public virtual bool AllowDelete
        {
            get { return allowDelete; }
            set
            {
                allowDelete = value;

                if (Changed != null)
                    Changed(this);
            }
        }

        private bool allowHidden;
        public virtual bool AllowHidden
        {
            get { return allowHidden; }
            set
            {
                allowHidden = value;

                if (Changed != null)
                    Changed(this);
            }
        }

        private bool isHidden;
        public virtual bool IsHidden
        {
            get { return isHidden; }
            set
            {
                isHidden = value;

                if (Changed != null)
                    Changed(this);
            }
        }

        // Properties
        private List<TreeNode> nodes = new List<TreeNode>();
        public int Count
        {
            get { return nodes.Count; }
        }

        /// <summary>
        /// Counts all descendants but not this node: each child adds one for itself plus its own
        /// subtree, so a root with two children, one of which has three children, gives 2 + 3 = 5.
        /// </summary>
        public int TotalCount
        {
            get
            {
                int count = 0;
                foreach (var node in nodes)
                    count += 1 + node.TotalCount;

                return count;
            }
        }

        /// <summary>
        /// A hidden node reports 0 for its whole subtree, but its parent still adds 1 for it, so a
        /// hidden child with four descendants contributes 1, and a hidden root returns 0.
        /// </summary>
        public int TotalVisibleCount
        {
            get
            {
                if (IsHidden)
                    return 0;

                int count = 0;
                foreach (var node in nodes)
                    count += 1 + node.TotalVisibleCount;

                return count;
            }
        }

        TreeNode parentNode = null;
        public TreeNode ParentNode
        {
            get { return parentNode; }
        }

        public TreeNode RootNode
        {
            get
            {
                TreeNode node = this;
                for (; node.ParentNode != null; node = node.ParentNode) { }

                return node;
            }
        }

        /// <summary>
        /// Set only through SetParentTree on this very node; nothing in TreeNode copies it to
        /// children, and while it is null every permission check on this node passes.
        /// </summary>
        Tree parentTree;
        public Tree ParentTree { get { return parentTree; } }
        internal void SetParentTree(Tree tree)
        {
            parentTree = tree;
        }

        /// <summary>
        /// Counts this node and each of its ancestors, so a root is at level 1 and its children at
        /// level 2; IsAllowedToAddWithMissingNode uses this value as the index of the type one step
        /// below this node.
        /// </summary>
        public int Level
        {
            get
            {
                int level = 0;
                TreeNode node = this;
                while (node != null)
                {
                    node = node.ParentNode;
                    ++level;
                }
                return level;
            }
        }

        public TreeNode[] InitNodes
        {
            // Replaces the whole child list: it clears old children recursively and detaches them,
            // then adds each new node only if IsAllowedToAdd passes and silently skips rejected
            // ones, with no placeholder fallback. It checks no duplicates, does not detach a new
            // node from a previous parent, and a null value just empties the list.
            set
            {
                foreach (var node in nodes)
                {
                    node.Clear();
                    if (NodeRemoved != null)
                        NodeRemoved(node);

                    node.parentNode = null;
                }

                nodes.Clear();
                if (value != null)
                {
                    foreach (var newNode in value)
                    {
                        if (IsAllowedToAdd(newNode))
                        {
                            nodes.Add(newNode);
                            newNode.parentNode = this;

                            if (NodeAdded != null)
                                NodeAdded(newNode);
                        }
                    }
                }

                if (Changed != null)
                    Changed(this);
            }
        }

        /// <summary>
        /// Yields lazily from the live list, so adding or removing children while enumerating makes
        /// the iterator throw.
        /// </summary>
        public IEnumerable<TreeNode> Nodes
        {
            get
            {
                foreach (var node in nodes)
                    yield return node;
            }
        }

        /// <summary>
        /// Breadth-first walk: each pass gathers the children of the previous level, so the result
        /// lists descendants level by level, excludes this node, and is empty for a childless node.
        /// </summary>
        public List<TreeNode> AllNodes
        {
            get
            {
                List<TreeNode> returnNodes;
                List<TreeNode> allNodes = new List<TreeNode>();
                // 첨 한번 추가
                returnNodes = new List<TreeNode>();
                returnNodes.Add(this);
                do
                {
                    // 이렇게 하면 returnNodes만큼 규모가 쌓인다. 이 this를 시작으로 하나씩 늘어남.
                    List<TreeNode> childNodes = new List<TreeNode>();
                    foreach (var childNote in returnNodes)
                    {
                        foreach (var childOfChildNote in childNote.Nodes)
                        {
                            childNodes.Add(childOfChildNote);
                            allNodes.Add(childOfChildNote);
                        }
                    }
                    returnNodes = childNodes;
                } while (returnNodes.Count != 0);
                return allNodes;
            }
        }

        /// <summary>
        /// Only direct children that have no children of their own; AllLeafs covers the whole
        /// subtree.
        /// </summary>
        public List<TreeNode> Leafs
        {
            get
            {
                List<TreeNode> leafs = new List<TreeNode>();
                foreach (var node in nodes)
                    if (node.Count == 0)
                        leafs.Add(node);

                return leafs;
            }
        }

        /// <summary>
        /// Breadth-first like AllNodes, but keeps only childless nodes and starts from this node,
        /// so a childless node returns a list holding just itself; IsAllowedToAdd relies on this to
        /// test a single new node as a path of its own.
        /// </summary>
        public List<TreeNode> AllLeafs
        {
            get
            {
                List<TreeNode> returnNodes;
                List<TreeNode> leafs = new List<TreeNode>();
                // 첨 한번 추가
                returnNodes = new List<TreeNode>();
                returnNodes.Add(this);
                do
                {
                    // 이렇게 하면 returnNodes만큼 규모가 쌓인다. 이 this를 시작으로 하나씩 늘어남.
                    List<TreeNode> childNodes = new List<TreeNode>();
                    foreach (var childNote in returnNodes)
                    {
                        if (childNote.Count == 0)
                        {
                            leafs.Add(childNote);
                        }
                        else
                            foreach (var childOfChildNote in childNote.Nodes)
                            {
                                childNodes.Add(childOfChildNote);
                            }
                    }

                    returnNodes = childNodes;
                } while (returnNodes.Count != 0);
                return leafs;
            }
        }

        // Functions
        public TreeNode this[int index]
        {
            get { return nodes[index]; }
            // Replaces the child at index without the IsAllowedToAdd check or the detach from a
            // previous parent that Add performs. The old child loses its parent link but keeps its
            // own children, and an index outside the list throws at the read before any event
            // fires.
            set
            {
                var oldNode = nodes[index];
                if (NodeRemoved != null)
                    NodeRemoved(oldNode);
                oldNode.parentNode = null;

                nodes[index] = value;
                value.parentNode = this;

                if (NodeAdded != null)
                    NodeAdded(value);

                if (Changed != null)
                    Changed(this);
            }
        }

        /// <summary>
        /// Uses &amp;= rather than &amp;&amp; so every node is tried even after a failure; the
        /// result is true only if all were added, and an empty list gives true.
        /// </summary>
        public bool Add(List<TreeNode> nodes)
        {
            bool result = true;
            foreach (var node in nodes)
                result &= Add(node);
            return result;
        }

        public bool Add(TreeNode node)
        {
            // The first branch is a direct add when the type paths allow it; the else branch tries
            // a placeholder between this node and the new one, then between this node's parent and
            // this node.
            if (IsAllowedToAdd(node))
            {
                if (nodes.Contains(node))
                    return false;

                if (IsAllowedToAdd(node) == false)
                    return false;

                // 다른 객체에서 추가되는 경우 다른 객체에서 제거 후 현재 객체에 추가
                if (node.ParentNode != null)
                    node.ParentNode.Remove(node);

                nodes.Add(node);
                node.parentNode = this;

                if (NodeAdded != null)
                    NodeAdded(node);

                if (Changed != null)
                    Changed(this);

                return true; // added
            }
            else
            {
                // First fallback: a placeholder of the type allowed directly below this node
                // becomes a child here and takes the new node as its child. With the allowed path
                // [Root, Group, Item], adding an Item straight to Root fails, so a new Group is
                // added to Root and the Item goes into that Group.
                TreeNode missingNode;
                if (IsAllowedToAddWithMissingNode(out missingNode, new List<TreeNode> { node }))    // 가능하다면 Missing 노드를 하나 만들어서
                {
                    Add(missingNode);                                                               // 해당 노드에 먼저 추가하고
                    missingNode.Add(node);                                                          // 타겟 노드를 해당 노드에 추가
                    return true;                                                                    // 추가되었다고 판단한다
                }

                // Second fallback: the placeholder is sought at this node's own level, so it takes
                // this node's place in the parent and holds both this node and the new node.
                if (this.ParentNode != null && this.ParentNode.IsAllowedToAddWithMissingNode(out missingNode, new List<TreeNode> { node }))
                {
                    // Parent and index are read first because missingNode.Add(this) removes this
                    // node from its parent, after which ParentNode is null and IndexOf no longer
                    // finds it.
                    var parentNode = this.ParentNode;            // My Parent
                    var indexOfMe = this.ParentNode.IndexOf(this); // 내 부모의 어디에 부착되어 있는지 알아낸 다음
                    missingNode.Add(this);                       // missing node에서 나를 추가한다
                    missingNode.Add(node);                       // 그리고 다시 새로운 노드를 missing node에 추가한다
                    return parentNode.Insert(indexOfMe, missingNode);           // missing nodes를 내 부모에 새로 끼어넣는다
                }

                return false;
            }
        }

        /// <summary>
        /// Same checks as the direct branch of Add, but at a given position and with no placeholder
        /// fallback; a node that is already a child returns false, and index must lie between 0 and
        /// Count or List.Insert throws.
        /// </summary>
        public bool Insert(int index, TreeNode node)
        {
            if (nodes.Contains(node))
                return false;

            if (IsAllowedToAdd(node) == false)
                return false;

            // 다른 객체에서 추가되는 경우 다른 객체에서 제거 후 현재 객체에 추가
            if (node.parentNode != null)
                node.parentNode.Remove(node);

            nodes.Insert(index, node);
            node.parentNode = this;

            if (NodeAdded != null)
                NodeAdded(node);

            if (Changed != null)
                Changed(this);

            return true; // added
        }

        /// <summary>
        /// Only direct children are removed, and descendants stay attached to the removed node; the
        /// list is updated before the events fire, and parentNode is cleared only afterwards.
        /// </summary>
        public bool Remove(TreeNode node)
        {
            if (nodes.Contains(node) == false)
                return false;

            nodes.Remove(node);

            if (NodeRemoved != null)
                NodeRemoved(node);

            if (Changed != null)
                Changed(this);

            node.parentNode = null;
            return true; // removed
        }

        /// <summary>
        /// Removes the given nodes wherever they sit below this node: it first recurses into every
        /// child, then removes those that are direct children here, and ignores nodes found
        /// nowhere.
        /// </summary>
        public void Remove(List<TreeNode> removingNodes)
        {
            foreach (var node in nodes)
                node.Remove(removingNodes);

            foreach (var removingNode in removingNodes)
                this.Remove(removingNode);
        }

        /// <summary>
        /// Depth-first: each child's own subtree is cleared, firing that child's events and
        /// Changed, before NodeRemoved fires for it here; the list is emptied only after the loop,
        /// since removing inside the foreach would break the enumeration.
        /// </summary>
        public void Clear()
        {
            foreach (var node in nodes)
            {
                node.Clear();
                if (NodeRemoved != null)
                    NodeRemoved(node);

                node.parentNode = null;
            }

            nodes.Clear();

            if (Changed != null)
                Changed(this);
        }

        public int IndexOf(TreeNode node)
        {
            return nodes.IndexOf(node);
        }

        /// <summary>
        /// Searches the whole subtree depth-first by reference, not just direct children, and does
        /// not count this node itself.
        /// </summary>
        public bool Contains(TreeNode node)
        {
            foreach (var cnode in nodes)
            {
                if (cnode == node)
                {
                    return true;
                }

                if (cnode.Contains(node))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks ancestors only, so a node never counts as its own parent.
        /// </summary>
        public bool HasParent(TreeNode node)
        {
            for (TreeNode pnode = ParentNode; pnode != null; pnode = pnode.ParentNode)
            {
                if (pnode == node)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A virtual hook for subclasses to draw into a WPF DrawingContext; the base node draws
        /// nothing.
        /// </summary>
        public virtual void Draw(DrawingContext dc, Rect headerArea, Rect contentArea)
        {
            // nothing
        }

        /// <summary>
        /// For each leaf of node's subtree it builds the type path root, …, this, node, …, leaf and
        /// accepts as soon as one path fits. With the allowed path [Root, Group, Item] and this a
        /// Group under Root, a childless Item gives [Root, Group, Item] and is accepted, while a
        /// Group gives [Root, Group, Group] and is rejected.
        /// </summary>
        public bool IsAllowedToAdd(TreeNode node)
        {
            if (ParentTree == null)
                return true;

            foreach (var leafNode in node.AllLeafs)
            {
                List<TreeNode> nodes = new List<TreeNode>();

                TreeNode cnode = leafNode;
                while (cnode != node)
                {
                    nodes.Insert(0, cnode);

                    cnode = cnode.ParentNode;
                }

                nodes.Insert(0, node);

                cnode = this;
                while (cnode != null)
                {
                    nodes.Insert(0, cnode);

                    cnode = cnode.ParentNode;
                }

                if (IsMatchingRelationship(ParentTree.GetAllowedTypeLists(), nodes))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Every node must pass on its own; an empty list gives true.
        /// </summary>
        public bool IsAllowedToAdd(List<TreeNode> nodes)
        {
            foreach (var node in nodes)
            {
                if (IsAllowedToAdd(node) == false)
                    return false;
            }

            return true;
        }

        private static bool IsMatchingRelationship(List<Type>[] relations, List<TreeNode> nodes)
        {
            foreach (var relation in relations)
            {
                if (IsMatchingRelationship(relation, nodes))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Prefix match: the path may be shorter than the relation but not longer, and each element
        /// must be of the listed type or derived from it, so [A, B] fits [A, B, C] while [A, B, C,
        /// D] does not.
        /// </summary>
        private static bool IsMatchingRelationship(List<Type> relation, List<TreeNode> nodes)
        {
            if (relation.Count < nodes.Count)
                return false;

            for (int i = 0; i < nodes.Count; ++i)
            {
                if (relation[i].IsAssignableFrom(nodes[i].GetType()) == false)
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Looks for a type that, placed directly below this node, makes every leaf path of every
        /// given node fit. It skips relations with no entry at index Level, and the first relation
        /// that passes yields a fresh instance as missingNode. With no ParentTree it returns true
        /// and a null missingNode, and an empty node list accepts the first relation that is long
        /// enough.
        /// </summary>
        public bool IsAllowedToAddWithMissingNode(out TreeNode missingNode, List<TreeNode> nodes)
        {
            missingNode = null;

            if (ParentTree == null)
                return true;

            foreach (var relation in ParentTree.GetAllowedTypeLists())
            {
                if (relation.Count <= this.Level)
                    continue;

                bool isAllowed = true;
                foreach (var relationNode in nodes)
                {
                    isAllowed = true;

                    foreach (var leafNode in relationNode.AllLeafs)
                    {
                        List<TreeNode> checkingNodes = new List<TreeNode>();
                        TreeNode checkingNode = leafNode;

                        while (checkingNode != relationNode)
                        {
                            checkingNodes.Insert(0, checkingNode);

                            checkingNode = checkingNode.ParentNode;
                        }

                        checkingNodes.Insert(0, relationNode);
                        // A throwaway instance of the candidate type stands in for the
                        // placeholder; Activator.CreateInstance needs a public parameterless
                        // constructor and throws without one, and the cast needs a TreeNode
                        // subtype.
                        checkingNodes.Insert(0, (TreeNode)Activator.CreateInstance(relation[this.Level]));

                        checkingNode = this;
                        while (checkingNode != null)
                        {
                            checkingNodes.Insert(0, checkingNode);

                            checkingNode = checkingNode.ParentNode;
                        }

                        if (IsMatchingRelationship(ParentTree.GetAllowedTypeLists(), checkingNodes) == false)
                        {
                            isAllowed = false;
                            break;
                        }
                    }

                    if (isAllowed == false)
                        break;
                }

                if (isAllowed == false)
                    continue;

                missingNode = (TreeNode)Activator.CreateInstance(relation[this.Level]);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Asks this node's parent, not this node, for a placeholder type; a root always gets
        /// false.
        /// </summary>
        public bool IsAllowedToAddWithMovingDestination(out TreeNode newDestinationNode, List<TreeNode> nodes)
        {
            newDestinationNode = null;
            if (ParentNode == null)
                return false;

            if (ParentNode.IsAllowedToAddWithMissingNode(out newDestinationNode, nodes) == false)
                return false;

            return true;
        }

        public bool IsAllowedToAddWithReplaceNode(out TreeNode replacingNode, List<TreeNode> nodes)
        {
            if (ParentNode == null)
            {
                replacingNode = null;
                return false;
            }

            if (ParentNode.IsAllowedToAddWithMissingNode(out replacingNode, nodes) == false)
                return false;

            if (ParentTree == null)
                return false;

            List<TreeNode> checkingNodes = new List<TreeNode>();

            TreeNode checkingNode = this;
            while (checkingNode != null)
            {
                checkingNodes.Insert(0, checkingNode);

                checkingNode = checkingNode.ParentNode;
            }

            checkingNodes.Add(replacingNode);
            checkingNodes.Add(this);

            IsMatchingRelationship(ParentTree.GetAllowedTypeLists(), checkingNodes);
            return false;
        }
    }
}
