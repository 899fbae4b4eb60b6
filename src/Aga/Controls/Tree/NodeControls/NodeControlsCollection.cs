/*
 * Keeps a tree's list of node controls and each control's parent link in step. Inserting adopts
 * the control into the owning tree, after taking it out of any other tree's list. Removing clears
 * the link. Each change asks the tree for a full update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Aga.Controls.Tree.NodeControls
{
    internal class NodeControlsCollection: Collection<NodeControl>
    {
        private TreeViewAdv _tree;

        public NodeControlsCollection(TreeViewAdv tree)
        {
            _tree = tree;
        }

        protected override void ClearItems()
        {
            _tree.BeginUpdate();
            try
            {
                // Removing one item at a time from the end sends every control through RemoveItem,
                // so each one has its parent cleared. BeginUpdate and EndUpdate bracket the whole
                // batch.
                while(Count!=0)
                    RemoveAt(Count-1);
                
            }
            finally
            {
                _tree.EndUpdate();
            }
        }

        protected override void InsertItem(int index, NodeControl item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            // A control whose parent is already this tree is not inserted again, so in that case
            // the call does nothing.
            if (item.Parent != _tree)
            {
                if (item.Parent != null)
                    item.Parent.NodeControls.Remove(item);
                base.InsertItem(index, item);
                item.AssignParent(_tree);
                _tree.FullUpdate();
            }
        }

        protected override void RemoveItem(int index)
        {
            // The parent is cleared while the item can still be read at this index, before the
            // base removal takes it out.
            base[index].AssignParent(null);
            base.RemoveItem(index);
            _tree.FullUpdate();
        }

        protected override void SetItem(int index, NodeControl item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            _tree.BeginUpdate();
            try
            {
                RemoveAt(index);
                InsertItem(index, item);
            }
            finally
            {
                _tree.EndUpdate();
            } 
        }
    }
}
