using System;
using System.Drawing;

namespace CaldaRel.Undo
{
    partial class frmUndoHistory
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lvUndoRecords = new System.Windows.Forms.ListView();
            this.colObject = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colProperty = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colOldValue = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.SuspendLayout();
            // 
            // lvUndoRecords
            // 
            this.lvUndoRecords.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvUndoRecords.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colObject,
            this.colProperty,
            this.colOldValue});
            this.lvUndoRecords.FullRowSelect = true;
            this.lvUndoRecords.GridLines = true;
            this.lvUndoRecords.HideSelection = false;
            this.lvUndoRecords.Location = new System.Drawing.Point(12, 12);
            this.lvUndoRecords.MultiSelect = false;
            this.lvUndoRecords.Name = "lvUndoRecords";
            this.lvUndoRecords.Size = new System.Drawing.Size(563, 432);
            this.lvUndoRecords.TabIndex = 0;
            this.lvUndoRecords.UseCompatibleStateImageBehavior = false;
            this.lvUndoRecords.View = System.Windows.Forms.View.Details;
            this.lvUndoRecords.SelectedIndexChanged += new System.EventHandler(this.lvUndoRecords_SelectedIndexChanged);
            this.lvUndoRecords.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvUndoRecords_MouseDoubleClick);
            // 
            // colObject
            // 
            this.colObject.Text = "ITEM";
            this.colObject.Width = 104;
            // 
            // colProperty
            // 
            this.colProperty.Text = "PROPERTY";
            this.colProperty.Width = 119;
            // 
            // colOldValue
            // 
            this.colOldValue.Text = "OLD VALUE";
            this.colOldValue.Width = 176;
            // 
            // frmUndoHistory
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(587, 456);
            this.Controls.Add(this.lvUndoRecords);
            this.Name = "frmUndoHistory";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "UNDO/REDO HISTORY";
            this.Load += new System.EventHandler(this.frmUndoHistory_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView lvUndoRecords;
        private System.Windows.Forms.ColumnHeader colObject;
        private System.Windows.Forms.ColumnHeader colProperty;
        private System.Windows.Forms.ColumnHeader colOldValue;
    }
}
