namespace CaldaRel.Undo
{
    partial class frmUndoHistoryTree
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
            this.treeItems = new System.Windows.Forms.TreeView();
            this.lvPropertyValues = new System.Windows.Forms.ListView();
            this.colValue = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.SuspendLayout();
            // 
            // treeItems
            // 
            this.treeItems.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.treeItems.Location = new System.Drawing.Point(12, 12);
            this.treeItems.Name = "treeItems";
            this.treeItems.Size = new System.Drawing.Size(233, 441);
            this.treeItems.TabIndex = 0;
            this.treeItems.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeItems_AfterSelect);
            // 
            // lvPropertyValues
            // 
            this.lvPropertyValues.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvPropertyValues.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colValue});
            this.lvPropertyValues.GridLines = true;
            this.lvPropertyValues.HideSelection = false;
            this.lvPropertyValues.Location = new System.Drawing.Point(251, 12);
            this.lvPropertyValues.MultiSelect = false;
            this.lvPropertyValues.Name = "lvPropertyValues";
            this.lvPropertyValues.Size = new System.Drawing.Size(265, 441);
            this.lvPropertyValues.TabIndex = 1;
            this.lvPropertyValues.UseCompatibleStateImageBehavior = false;
            this.lvPropertyValues.View = System.Windows.Forms.View.Details;
            this.lvPropertyValues.SelectedIndexChanged += new System.EventHandler(this.lvPropertyValues_SelectedIndexChanged);
            this.lvPropertyValues.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvPropertyValues_MouseDoubleClick);
            // 
            // colValue
            // 
            this.colValue.Text = "Value";
            this.colValue.Width = 255;
            // 
            // frmUndoHistoryTree
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(528, 465);
            this.Controls.Add(this.lvPropertyValues);
            this.Controls.Add(this.treeItems);
            this.Name = "frmUndoHistoryTree";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "UNDO HISTORY";
            this.Load += new System.EventHandler(this.frmUndoHistoryTree_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TreeView treeItems;
        private System.Windows.Forms.ListView lvPropertyValues;
        private System.Windows.Forms.ColumnHeader colValue;
    }
}
