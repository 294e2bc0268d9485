namespace utilUIDotNet.UserControls.Basic
{
    partial class UserControlFolderView
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.controlFolderView = new utilUIDotNet.Controls.Basic.ControlFolderView();
            this.toolStripFolderView = new utilUIDotNet.Controls.Basic.ControlToolStrip(this.components);
            this.controlPictureBox = new utilUIDotNet.Controls.ControlPictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.controlPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // controlFolderView
            // 
            this.controlFolderView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.controlFolderView.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.controlFolderView.HideSelection = false;
            this.controlFolderView.Location = new System.Drawing.Point(0, 25);
            this.controlFolderView.Margin = new System.Windows.Forms.Padding(0);
            this.controlFolderView.Name = "controlFolderView";
            this.controlFolderView.Size = new System.Drawing.Size(175, 148);
            this.controlFolderView.Sorted = true;
            this.controlFolderView.TabIndex = 0;
            this.controlFolderView.SelectedFolderChanged += new utilUIDotNet.Controls.Basic.ControlFolderView.SelectedFolderChangedEventHandler(this.controlFolderView_SelectedFolderChanged);
            this.controlFolderView.FolderContentChanged += new utilUIDotNet.Controls.Basic.ControlFolderView.FolderContentChangedEventHandler(this.controlFolderView_FolderContentChanged);
            this.controlFolderView.OnAddPathNode += new utilUIDotNet.Controls.Basic.ControlFolderView.AddPathNodeEventHandler(this.controlFolderView_OnAddPathNode);
            this.controlFolderView.OnRemovePathNode += new utilUIDotNet.Controls.Basic.ControlFolderView.RemovePathNodeEventHandler(this.controlFolderView_OnRemovePathNode);
            this.controlFolderView.OnRemoveAblePathNode += new utilUIDotNet.Controls.Basic.ControlFolderView.RemoveAblePathNodeEventHandler(this.controlFolderView_OnRemoveAblePathNode);
            this.controlFolderView.SizeChanged += new System.EventHandler(this.controlFolderView_SizeChanged);
            // 
            // toolStripFolderView
            // 
            this.toolStripFolderView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.toolStripFolderView.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.toolStripFolderView.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripFolderView.Location = new System.Drawing.Point(0, 0);
            this.toolStripFolderView.Name = "toolStripFolderView";
            this.toolStripFolderView.Padding = new System.Windows.Forms.Padding(0, 0, 1, 1);
            this.toolStripFolderView.Size = new System.Drawing.Size(175, 25);
            this.toolStripFolderView.TabIndex = 1;
            this.toolStripFolderView.TooltipText = null;
            this.toolStripFolderView.SizeChanged += new System.EventHandler(this.toolStripFolderView_SizeChanged);
            this.toolStripFolderView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.toolStripFolderView_MouseUp);
            // 
            // controlPictureBox
            // 
            this.controlPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.controlPictureBox.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.controlPictureBox.Location = new System.Drawing.Point(153, 3);
            this.controlPictureBox.Name = "controlPictureBox";
            this.controlPictureBox.ResourceImage = "";
            this.controlPictureBox.Size = new System.Drawing.Size(19, 17);
            this.controlPictureBox.TabIndex = 4;
            this.controlPictureBox.TabStop = false;
            this.controlPictureBox.TooltipText = "";
            this.controlPictureBox.TransparenceColor = System.Drawing.Color.Empty;
            this.controlPictureBox.MouseClick += new System.Windows.Forms.MouseEventHandler(this.controlPictureBox_MouseClick);
            // 
            // UserControlFolderView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.controlPictureBox);
            this.Controls.Add(this.controlFolderView);
            this.Controls.Add(this.toolStripFolderView);
            this.Margin = new System.Windows.Forms.Padding(5);
            this.Name = "UserControlFolderView";
            ((System.ComponentModel.ISupportInitialize)(this.controlPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private utilUIDotNet.Controls.Basic.ControlFolderView controlFolderView;
        private utilUIDotNet.Controls.Basic.ControlToolStrip toolStripFolderView;
        private utilUIDotNet.Controls.ControlPictureBox controlPictureBox;
    }
}
