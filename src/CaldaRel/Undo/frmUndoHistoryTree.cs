/*
 * Groups the undo records into a two-level tree: each owning object (attribute records go under
 * their topic) gets a top-level node, and each property name gets a child node beneath it. Every
 * child node holds its records in history order. Selecting a child fills the value list, and
 * double-clicking a value moves the history position and reapplies that record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;



namespace CaldaRel.Undo
{
    public partial class frmUndoHistoryTree : Form
    {
        /// <summary>
        /// Maps each owning object to its top-level node, so later records for the same owner reuse
        /// that node instead of adding a duplicate.
        /// </summary>
        Dictionary<VdcBaseObject, TreeNode> _dictItems = new Dictionary<VdcBaseObject, TreeNode>();

        //------------------------------------------------------------------------------------------------------------------------
        public frmUndoHistoryTree()
        {
            InitializeComponent();
        }

        //------------------------------------------------------------------------------------------------------------------------
        private void frmUndoHistoryTree_Load(object sender, EventArgs e)
        {
            this.Init();
        }

        //------------------------------------------------------------------------------------------------------------------------
        private void Init()
        {
            // show all records in order from top to bottom
            foreach (clsUndoRecord record in clsUndoHistory._lstUndoRecords)
            {
                TreeNode oNode = null;
                VdcBaseObject owner = record.GetOwnerObject();
                // Attribute records are grouped under the topic that owns the attribute rather
                // than under the attribute itself.
                if (owner is CaldaRel.Topics.TopicAttribute)
                    owner = ((CaldaRel.Topics.TopicAttribute)owner)._owner;
                // Records whose owner resolves to null, including attributes without an owning
                // topic, are left out of the tree.
                if (owner != null)
                {
                    if (_dictItems.ContainsKey( owner))
                        oNode = _dictItems[owner];
                    else
                    {
                        // The node text comes from the first record seen for this owner; for an
                        // attribute record this is the owning topic's Heading.
                        oNode = this.treeItems.Nodes.Add(record.GetOwnerObjectName());
                        // Top-level node Tags hold a property-name-to-child-node dictionary, while
                        // child node Tags hold a List<clsUndoRecord>; the AfterSelect handler
                        // tells the two levels apart by this type.
                        oNode.Tag = new Dictionary<string, TreeNode>();
                        _dictItems.Add(owner, oNode);
                    }
                    Dictionary<string, TreeNode> oNodeProperties = oNode.Tag as Dictionary<string, TreeNode>;
                    TreeNode oNodeProperty = null;
                    // Keys use GetPropertyName, so an attribute record is filed under the
                    // attribute's Name.
                    if (oNodeProperties.ContainsKey(record.GetPropertyName()))
                        oNodeProperty = oNodeProperties[record.GetPropertyName()];
                    else
                    {
                        oNodeProperty = oNode.Nodes.Add(record.GetPropertyName());
                        oNodeProperty.Tag = new List<clsUndoRecord>();
                        oNodeProperties.Add(record.GetPropertyName(), oNodeProperty);
                    }
                    (oNodeProperty.Tag as List<clsUndoRecord>).Add(record);
                }
            }
        }

        private void treeItems_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (this.treeItems.SelectedNode == null)
                return;
            if (this.treeItems.SelectedNode.Tag == null)
                return;
            List<clsUndoRecord> lstUndoRecords = this.treeItems.SelectedNode.Tag as List<clsUndoRecord>;
            // Selecting a top-level node gives a dictionary Tag, the cast yields null, and the
            // value list keeps its previous contents.
            if (lstUndoRecords == null)
                return;
            this.fillListFromUndoRecord(lstUndoRecords);
        }

        /// <summary>
        /// Rebuilds the value list from one property's records, clearing it first so values from a
        /// previously selected property don't remain.
        /// </summary>
        private void fillListFromUndoRecord(List<clsUndoRecord> lstUndoRecords)
        {
            if (lstUndoRecords == null)
                return;
            this.lvPropertyValues.Items.Clear();
            foreach(clsUndoRecord oUndoRecord in lstUndoRecords)
            {
                // Each row shows the saved value and keeps its record in Tag for the double-click
                // handler.
                this.lvPropertyValues.Items.Add(oUndoRecord.GetPropertyValue()).Tag = oUndoRecord;
            }
        }

        private void lvPropertyValues_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void lvPropertyValues_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (this.lvPropertyValues.SelectedItems.Count < 1)
                return;
            ListViewItem oItem = this.lvPropertyValues.SelectedItems[0];
            if (oItem == null)
                return;
            if (oItem.Tag == null)
                return;
            clsUndoRecord oUndoRecord = oItem.Tag as clsUndoRecord;

            if (oUndoRecord == null)
                return;
            // The index passed is the row's position in this property's value list minus one, so
            // the first value row passes -1.
            clsUndoHistory.MoveToIndex(oItem.Index - 1);
            oUndoRecord.ReApply();
        }
    }
}
