/*
 * Shows every undo record as a flat list in history order, with the item, property and saved value
 * for each. Double-clicking a row moves the shared history position via clsUndoHistory.MoveToIndex
 * and then reapplies that row's record.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace CaldaRel.Undo
{
    public partial class frmUndoHistory : Form
    {
        //------------------------------------------------------------------------------------------------------------------------
        public frmUndoHistory()
        {
            InitializeComponent();
        }

        //------------------------------------------------------------------------------------------------------------------------
        private void frmUndoHistory_Load(object sender, EventArgs e)
        {
            // Rows are built on Load, so the list reflects the history as it is when the form
            // opens and is not refreshed afterwards.
            this.Init();
        }

        //------------------------------------------------------------------------------------------------------------------------
        private void Init()
        {
            // show all records in order from top to bottom
            foreach(clsUndoRecord record in clsUndoHistory._lstUndoRecords)
            {
                // Row order matches clsUndoHistory._lstUndoRecords, so a row's Index equals the
                // record's position in that list; the double-click handler depends on this.
                ListViewItem lvItem = this.lvUndoRecords.Items.Add(record.GetOwnerObjectName());
                lvItem.SubItems.Add(record.GetPropertyName());
                lvItem.SubItems.Add(record.GetPropertyValue());
                // The record is kept in Tag so the double-click handler can reach it without
                // searching the history.
                lvItem.Tag = record;
            }
        }

        //------------------------------------------------------------------------------------------------------------------------
        private void lvUndoRecords_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (this.lvUndoRecords.SelectedItems.Count < 1)
                return;
            ListViewItem oItem = this.lvUndoRecords.SelectedItems[0];
            if (oItem == null)
                return;
            if (oItem.Tag == null)
                return;
            clsUndoRecord oUndoRecord = oItem.Tag as clsUndoRecord;

            if (oUndoRecord == null)
                return;
            // Passes the position just before the clicked row: clicking the third row (Index 2)
            // passes 1, and the first row passes -1.
            clsUndoHistory.MoveToIndex(oItem.Index - 1);
            oUndoRecord.ReApply();
        }

        //------------------------------------------------------------------------------------------------------------------------
        private void lvUndoRecords_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
    }
}
