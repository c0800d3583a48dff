namespace LogicPlugin
{
    partial class sectionForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(sectionForm));
            this.projectTreeView = new System.Windows.Forms.TreeView();
            this.radioButtonAuto = new System.Windows.Forms.RadioButton();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.selectedNodeTextBox = new System.Windows.Forms.TextBox();
            this.radioButtonCurrentFolder = new System.Windows.Forms.RadioButton();
            this.treeViewAuto = new System.Windows.Forms.TreeView();
            this.button1 = new System.Windows.Forms.Button();
            this.imageListTV = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // projectTreeView
            // 
            this.projectTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.projectTreeView.BackColor = System.Drawing.SystemColors.WindowFrame;
            this.projectTreeView.ImageIndex = 0;
            this.projectTreeView.ImageList = this.imageListTV;
            this.projectTreeView.Location = new System.Drawing.Point(10, 1);
            this.projectTreeView.Margin = new System.Windows.Forms.Padding(2);
            this.projectTreeView.Name = "projectTreeView";
            this.projectTreeView.SelectedImageIndex = 0;
            this.projectTreeView.Size = new System.Drawing.Size(348, 374);
            this.projectTreeView.TabIndex = 1;
            this.projectTreeView.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.projectTreeView_AfterExpand);
            this.projectTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.projectTreeView_AfterSelect);
            // 
            // radioButtonAuto
            // 
            this.radioButtonAuto.Location = new System.Drawing.Point(12, 1);
            this.radioButtonAuto.Name = "radioButtonAuto";
            this.radioButtonAuto.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.radioButtonAuto.Size = new System.Drawing.Size(184, 37);
            this.radioButtonAuto.TabIndex = 2;
            this.radioButtonAuto.TabStop = true;
            this.radioButtonAuto.Text = "Размещение  согласно Постановлению 87:";
            this.radioButtonAuto.UseVisualStyleBackColor = true;
            this.radioButtonAuto.Visible = false;
            this.radioButtonAuto.CheckedChanged += new System.EventHandler(this.radioButtonAuto_CheckedChanged);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Location = new System.Drawing.Point(203, 403);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "ОК";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.Location = new System.Drawing.Point(284, 403);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Отмена";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // selectedNodeTextBox
            // 
            this.selectedNodeTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.selectedNodeTextBox.Cursor = System.Windows.Forms.Cursors.Default;
            this.selectedNodeTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.selectedNodeTextBox.Location = new System.Drawing.Point(12, 378);
            this.selectedNodeTextBox.Margin = new System.Windows.Forms.Padding(2);
            this.selectedNodeTextBox.Name = "selectedNodeTextBox";
            this.selectedNodeTextBox.ReadOnly = true;
            this.selectedNodeTextBox.Size = new System.Drawing.Size(348, 19);
            this.selectedNodeTextBox.TabIndex = 5;
            // 
            // radioButtonCurrentFolder
            // 
            this.radioButtonCurrentFolder.Location = new System.Drawing.Point(10, 297);
            this.radioButtonCurrentFolder.Name = "radioButtonCurrentFolder";
            this.radioButtonCurrentFolder.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.radioButtonCurrentFolder.Size = new System.Drawing.Size(349, 21);
            this.radioButtonCurrentFolder.TabIndex = 6;
            this.radioButtonCurrentFolder.TabStop = true;
            this.radioButtonCurrentFolder.Text = "Размещение в указанной папке дерева проектов:";
            this.radioButtonCurrentFolder.UseVisualStyleBackColor = true;
            this.radioButtonCurrentFolder.Visible = false;
            // 
            // treeViewAuto
            // 
            this.treeViewAuto.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeViewAuto.Enabled = false;
            this.treeViewAuto.Location = new System.Drawing.Point(10, 43);
            this.treeViewAuto.Margin = new System.Windows.Forms.Padding(2);
            this.treeViewAuto.Name = "treeViewAuto";
            this.treeViewAuto.Size = new System.Drawing.Size(348, 249);
            this.treeViewAuto.TabIndex = 7;
            this.treeViewAuto.Visible = false;
            this.treeViewAuto.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewAuto_AfterSelect);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(202, 1);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(156, 37);
            this.button1.TabIndex = 8;
            this.button1.Text = "Автоматическое определение размещения";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // imageListTV
            // 
            this.imageListTV.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListTV.ImageStream")));
            this.imageListTV.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListTV.Images.SetKeyName(0, "fc.png");
            this.imageListTV.Images.SetKeyName(1, "fo.png");
            this.imageListTV.Images.SetKeyName(2, "n1f.png");
            this.imageListTV.Images.SetKeyName(3, "n1.png");
            // 
            // sectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(370, 430);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.treeViewAuto);
            this.Controls.Add(this.radioButtonCurrentFolder);
            this.Controls.Add(this.selectedNodeTextBox);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.radioButtonAuto);
            this.Controls.Add(this.projectTreeView);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 400);
            this.Name = "sectionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Выберите расположение документов";
            this.Load += new System.EventHandler(this.sectionForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.TreeView projectTreeView;
        private System.Windows.Forms.RadioButton radioButtonAuto;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.TextBox selectedNodeTextBox;
        private System.Windows.Forms.RadioButton radioButtonCurrentFolder;
        private System.Windows.Forms.TreeView treeViewAuto;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ImageList imageListTV;
    }
}
