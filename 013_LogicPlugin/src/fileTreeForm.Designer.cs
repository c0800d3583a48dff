namespace LogicPlugin
{
    partial class fileTreeForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ToolStrip mainMenuStrip;
            this.tbPublication = new System.Windows.Forms.ToolStripButton();
            this.tbFull = new System.Windows.Forms.ToolStripButton();
            this.tbFD = new System.Windows.Forms.ToolStripButton();
            this.tbOD = new System.Windows.Forms.ToolStripButton();
            this.dwgContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.recognizeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.publicationMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toggleModeButton = new System.Windows.Forms.CheckBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.главноеМенюToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemPublication = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemPaletteSwitch = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemEditStamps = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemExpotDocPdf = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemExportAllPDF = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.MenuItemExportDocDwg = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemExportAllDocsDwg = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.MenuItemExportFileDwg = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemExportAllFilesDwg = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.PrintSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.PrintToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.видToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemFull = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemFD = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuItemOD = new System.Windows.Forms.ToolStripMenuItem();
            this.statusNode = new System.Windows.Forms.StatusStrip();
            this.toolStripGifAnimator = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.docPropsGrid = new System.Windows.Forms.PropertyGrid();
            mainMenuStrip = new System.Windows.Forms.ToolStrip();
            mainMenuStrip.SuspendLayout();
            this.dwgContextMenu.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.statusNode.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).BeginInit();
            this.splitContainer3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenuStrip
            // 
            mainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tbPublication,
            this.tbFull,
            this.tbFD,
            this.tbOD});
            mainMenuStrip.Location = new System.Drawing.Point(0, 24);
            mainMenuStrip.Name = "mainMenuStrip";
            mainMenuStrip.Size = new System.Drawing.Size(752, 25);
            mainMenuStrip.TabIndex = 2;
            // 
            // tbPublication
            // 
            this.tbPublication.Enabled = false;
            this.tbPublication.Image = global::LogicPlugin.Properties.Resources.n3;
            this.tbPublication.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbPublication.Name = "tbPublication";
            this.tbPublication.Size = new System.Drawing.Size(106, 22);
            this.tbPublication.Text = "Опубликовать";
            this.tbPublication.ToolTipText = "Опубликовать документ";
            this.tbPublication.Click += new System.EventHandler(this.tbAction_Click);
            // 
            // tbFull
            // 
            this.tbFull.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tbFull.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbFull.Name = "tbFull";
            this.tbFull.Size = new System.Drawing.Size(53, 22);
            this.tbFull.Text = "Полная";
            this.tbFull.ToolTipText = "Отображается полная информация";
            this.tbFull.Click += new System.EventHandler(this.tbView_Click);
            // 
            // tbFD
            // 
            this.tbFD.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tbFD.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbFD.Name = "tbFD";
            this.tbFD.Size = new System.Drawing.Size(104, 22);
            this.tbFD.Text = "Папка-Документ";
            this.tbFD.ToolTipText = "Отображаются узлы в виде Папка-Документ";
            this.tbFD.Click += new System.EventHandler(this.tbView_Click);
            // 
            // tbOD
            // 
            this.tbOD.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tbOD.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbOD.Name = "tbOD";
            this.tbOD.Size = new System.Drawing.Size(74, 22);
            this.tbOD.Text = "Документы";
            this.tbOD.ToolTipText = "Отображаются только документы";
            this.tbOD.Click += new System.EventHandler(this.tbView_Click);
            // 
            // dwgContextMenu
            // 
            this.dwgContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.recognizeMenuItem,
            this.publicationMenuItem,
            this.exportMenuItem,
            this.saveMenuItem});
            this.dwgContextMenu.Name = "dwgContextMenu";
            this.dwgContextMenu.Size = new System.Drawing.Size(175, 92);
            // 
            // recognizeMenuItem
            // 
            this.recognizeMenuItem.Image = global::LogicPlugin.Properties.Resources.n2;
            this.recognizeMenuItem.Name = "recognizeMenuItem";
            this.recognizeMenuItem.Size = new System.Drawing.Size(174, 22);
            this.recognizeMenuItem.Text = "Распознать...";
            this.recognizeMenuItem.ToolTipText = "Запуск програмы распознавания для извлечения документов из файла DWG";
            this.recognizeMenuItem.Click += new System.EventHandler(this.MenuItem_Click);
            // 
            // publicationMenuItem
            // 
            this.publicationMenuItem.Image = global::LogicPlugin.Properties.Resources.n3;
            this.publicationMenuItem.Name = "publicationMenuItem";
            this.publicationMenuItem.Size = new System.Drawing.Size(174, 22);
            this.publicationMenuItem.Text = "Опубликовать";
            this.publicationMenuItem.Click += new System.EventHandler(this.MenuItem_Click);
            // 
            // exportMenuItem
            // 
            this.exportMenuItem.Image = global::LogicPlugin.Properties.Resources.n5;
            this.exportMenuItem.Name = "exportMenuItem";
            this.exportMenuItem.Size = new System.Drawing.Size(174, 22);
            this.exportMenuItem.Text = "Сохранить в ";
            this.exportMenuItem.Click += new System.EventHandler(this.MenuItem_Click);
            // 
            // saveMenuItem
            // 
            this.saveMenuItem.Image = global::LogicPlugin.Properties.Resources.s1;
            this.saveMenuItem.Name = "saveMenuItem";
            this.saveMenuItem.Size = new System.Drawing.Size(174, 22);
            this.saveMenuItem.Text = "Выгрузить чертеж";
            this.saveMenuItem.Click += new System.EventHandler(this.saveMenuItem_Click);
            // 
            // toggleModeButton
            // 
            this.toggleModeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.toggleModeButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.toggleModeButton.AutoCheck = false;
            this.toggleModeButton.AutoSize = true;
            this.toggleModeButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.toggleModeButton.Location = new System.Drawing.Point(722, 27);
            this.toggleModeButton.Name = "toggleModeButton";
            this.toggleModeButton.Size = new System.Drawing.Size(21, 22);
            this.toggleModeButton.TabIndex = 5;
            this.toggleModeButton.Text = "В";
            this.toggleModeButton.UseVisualStyleBackColor = true;
            this.toggleModeButton.Visible = false;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.главноеМенюToolStripMenuItem,
            this.видToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(752, 24);
            this.menuStrip1.TabIndex = 7;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // главноеМенюToolStripMenuItem
            // 
            this.главноеМенюToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItemPublication,
            this.menuItemPaletteSwitch,
            this.menuItemEditStamps,
            this.toolStripSeparator5,
            this.menuItemSettings,
            this.toolStripSeparator2,
            this.toolStripMenuItem7,
            this.toolStripSeparator1,
            this.PrintSettingsToolStripMenuItem,
            this.PrintToolStripMenuItem});
            this.главноеМенюToolStripMenuItem.Name = "главноеМенюToolStripMenuItem";
            this.главноеМенюToolStripMenuItem.Size = new System.Drawing.Size(70, 20);
            this.главноеМенюToolStripMenuItem.Text = "Действия";
            this.главноеМенюToolStripMenuItem.MouseDown += new System.Windows.Forms.MouseEventHandler(this.главноеМенюToolStripMenuItem_MouseDown);
            // 
            // MenuItemPublication
            // 
            this.MenuItemPublication.Enabled = false;
            this.MenuItemPublication.Image = global::LogicPlugin.Properties.Resources.n3;
            this.MenuItemPublication.Name = "MenuItemPublication";
            this.MenuItemPublication.Size = new System.Drawing.Size(203, 22);
            this.MenuItemPublication.Text = "Опубликовать";
            this.MenuItemPublication.Click += new System.EventHandler(this.опубликоватьToolStripMenuItem_Click);
            // 
            // menuItemPaletteSwitch
            // 
            this.menuItemPaletteSwitch.Name = "menuItemPaletteSwitch";
            this.menuItemPaletteSwitch.Size = new System.Drawing.Size(203, 22);
            this.menuItemPaletteSwitch.Text = "Изменить палитру";
            this.menuItemPaletteSwitch.Click += new System.EventHandler(this.menuItemPaletteSwitch_Click);
            // 
            // menuItemEditStamps
            // 
            this.menuItemEditStamps.Name = "menuItemEditStamps";
            this.menuItemEditStamps.Size = new System.Drawing.Size(203, 22);
            this.menuItemEditStamps.Text = "Шаблоны штампов";
            this.menuItemEditStamps.Click += new System.EventHandler(this.menuItemEditStamps_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(200, 6);
            // 
            // menuItemSettings
            // 
            this.menuItemSettings.Image = global::LogicPlugin.Properties.Resources.p1;
            this.menuItemSettings.Name = "menuItemSettings";
            this.menuItemSettings.Size = new System.Drawing.Size(203, 22);
            this.menuItemSettings.Text = "Настройки программы";
            this.menuItemSettings.Click += new System.EventHandler(this.menuItemSettings_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(200, 6);
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItemExpotDocPdf,
            this.MenuItemExportAllPDF,
            this.toolStripSeparator3,
            this.MenuItemExportDocDwg,
            this.MenuItemExportAllDocsDwg,
            this.toolStripSeparator4,
            this.MenuItemExportFileDwg,
            this.MenuItemExportAllFilesDwg});
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            this.toolStripMenuItem7.Size = new System.Drawing.Size(203, 22);
            this.toolStripMenuItem7.Text = "Экспортировать";
            // 
            // MenuItemExpotDocPdf
            // 
            this.MenuItemExpotDocPdf.Name = "MenuItemExpotDocPdf";
            this.MenuItemExpotDocPdf.Size = new System.Drawing.Size(196, 22);
            this.MenuItemExpotDocPdf.Text = "Документ в PDF";
            this.MenuItemExpotDocPdf.Click += new System.EventHandler(this.MenuItemExpotDocPdf_Click);
            // 
            // MenuItemExportAllPDF
            // 
            this.MenuItemExportAllPDF.Name = "MenuItemExportAllPDF";
            this.MenuItemExportAllPDF.Size = new System.Drawing.Size(196, 22);
            this.MenuItemExportAllPDF.Text = "Все документы в PDF";
            this.MenuItemExportAllPDF.Click += new System.EventHandler(this.MenuItemExportAllPDF_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(193, 6);
            // 
            // MenuItemExportDocDwg
            // 
            this.MenuItemExportDocDwg.Name = "MenuItemExportDocDwg";
            this.MenuItemExportDocDwg.Size = new System.Drawing.Size(196, 22);
            this.MenuItemExportDocDwg.Text = "Документ в DWG";
            this.MenuItemExportDocDwg.Click += new System.EventHandler(this.MenuItemExportDocDwg_Click);
            // 
            // MenuItemExportAllDocsDwg
            // 
            this.MenuItemExportAllDocsDwg.Name = "MenuItemExportAllDocsDwg";
            this.MenuItemExportAllDocsDwg.Size = new System.Drawing.Size(196, 22);
            this.MenuItemExportAllDocsDwg.Text = "Все документы в DWG";
            this.MenuItemExportAllDocsDwg.Click += new System.EventHandler(this.MenuItemExportAllDocsDwg_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(193, 6);
            // 
            // MenuItemExportFileDwg
            // 
            this.MenuItemExportFileDwg.Name = "MenuItemExportFileDwg";
            this.MenuItemExportFileDwg.Size = new System.Drawing.Size(196, 22);
            this.MenuItemExportFileDwg.Text = "Файл DWG";
            this.MenuItemExportFileDwg.Click += new System.EventHandler(this.MenuItemExportFileDwg_Click);
            // 
            // MenuItemExportAllFilesDwg
            // 
            this.MenuItemExportAllFilesDwg.Name = "MenuItemExportAllFilesDwg";
            this.MenuItemExportAllFilesDwg.Size = new System.Drawing.Size(196, 22);
            this.MenuItemExportAllFilesDwg.Text = "Все файлы DWG";
            this.MenuItemExportAllFilesDwg.Click += new System.EventHandler(this.MenuItemExportAllFilesDwg_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(200, 6);
            // 
            // PrintSettingsToolStripMenuItem
            // 
            this.PrintSettingsToolStripMenuItem.Name = "PrintSettingsToolStripMenuItem";
            this.PrintSettingsToolStripMenuItem.Size = new System.Drawing.Size(203, 22);
            this.PrintSettingsToolStripMenuItem.Text = "Настройки печати";
            this.PrintSettingsToolStripMenuItem.Click += new System.EventHandler(this.PrintSettingsToolStripMenuItem_Click);
            // 
            // PrintToolStripMenuItem
            // 
            this.PrintToolStripMenuItem.Enabled = false;
            this.PrintToolStripMenuItem.Name = "PrintToolStripMenuItem";
            this.PrintToolStripMenuItem.Size = new System.Drawing.Size(203, 22);
            this.PrintToolStripMenuItem.Text = "Печать";
            this.PrintToolStripMenuItem.Click += new System.EventHandler(this.PrintToolStripMenuItem_Click);
            // 
            // видToolStripMenuItem
            // 
            this.видToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItemFull,
            this.MenuItemFD,
            this.MenuItemOD});
            this.видToolStripMenuItem.Name = "видToolStripMenuItem";
            this.видToolStripMenuItem.Size = new System.Drawing.Size(39, 20);
            this.видToolStripMenuItem.Text = "Вид";
            // 
            // MenuItemFull
            // 
            this.MenuItemFull.Name = "MenuItemFull";
            this.MenuItemFull.Size = new System.Drawing.Size(191, 22);
            this.MenuItemFull.Text = "Полная информация";
            this.MenuItemFull.Click += new System.EventHandler(this.MenuItemView_Click);
            // 
            // MenuItemFD
            // 
            this.MenuItemFD.Name = "MenuItemFD";
            this.MenuItemFD.Size = new System.Drawing.Size(191, 22);
            this.MenuItemFD.Text = "Папка-документ";
            this.MenuItemFD.Click += new System.EventHandler(this.MenuItemView_Click);
            // 
            // MenuItemOD
            // 
            this.MenuItemOD.Name = "MenuItemOD";
            this.MenuItemOD.Size = new System.Drawing.Size(191, 22);
            this.MenuItemOD.Text = "Только документы";
            this.MenuItemOD.Click += new System.EventHandler(this.MenuItemView_Click);
            // 
            // statusNode
            // 
            this.statusNode.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripGifAnimator,
            this.toolStripStatusLabel1});
            this.statusNode.Location = new System.Drawing.Point(0, 504);
            this.statusNode.Name = "statusNode";
            this.statusNode.ShowItemToolTips = true;
            this.statusNode.Size = new System.Drawing.Size(752, 22);
            this.statusNode.TabIndex = 8;
            this.statusNode.Text = "statusStrip1";
            // 
            // toolStripGifAnimator
            // 
            this.toolStripGifAnimator.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripGifAnimator.Image = global::LogicPlugin.Properties.Resources.processing;
            this.toolStripGifAnimator.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripGifAnimator.Name = "toolStripGifAnimator";
            this.toolStripGifAnimator.ShowDropDownArrow = false;
            this.toolStripGifAnimator.Size = new System.Drawing.Size(20, 20);
            this.toolStripGifAnimator.Text = "toolStripGifAnimator";
            this.toolStripGifAnimator.ToolTipText = "Идет публикация.";
            this.toolStripGifAnimator.Visible = false;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.AutoToolTip = true;
            this.toolStripStatusLabel1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
            this.toolStripStatusLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // progressBar1
            // 
            this.progressBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar1.Location = new System.Drawing.Point(0, 481);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(752, 23);
            this.progressBar1.TabIndex = 0;
            this.progressBar1.Visible = false;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(0, 51);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(2);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer3);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(752, 432);
            this.splitContainer1.SplitterDistance = 221;
            this.splitContainer1.SplitterWidth = 3;
            this.splitContainer1.TabIndex = 0;
            // 
            // splitContainer3
            // 
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.Location = new System.Drawing.Point(0, 0);
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer3.Size = new System.Drawing.Size(221, 432);
            this.splitContainer3.SplitterDistance = 25;
            this.splitContainer3.TabIndex = 0;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.docPropsGrid);
            this.splitContainer2.Size = new System.Drawing.Size(528, 432);
            this.splitContainer2.SplitterDistance = 292;
            this.splitContainer2.SplitterWidth = 1;
            this.splitContainer2.TabIndex = 4;
            // 
            // docPropsGrid
            // 
            this.docPropsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.docPropsGrid.HelpVisible = false;
            this.docPropsGrid.Location = new System.Drawing.Point(0, 0);
            this.docPropsGrid.Margin = new System.Windows.Forms.Padding(2);
            this.docPropsGrid.Name = "docPropsGrid";
            this.docPropsGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.docPropsGrid.Size = new System.Drawing.Size(528, 139);
            this.docPropsGrid.TabIndex = 0;
            this.docPropsGrid.ToolbarVisible = false;
            this.docPropsGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.docPropsGrid_PropertyValueChanged);
            // 
            // fileTreeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(752, 526);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.statusNode);
            this.Controls.Add(this.toggleModeButton);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(mainMenuStrip);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "fileTreeForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Pilot-ICE | Вектор-Омега Публикация";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.fileTreeForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.fileTreeForm_FormClosed);
            this.Load += new System.EventHandler(this.fileTreeForm_Load);
            this.Shown += new System.EventHandler(this.fileTreeForm_Shown);
            mainMenuStrip.ResumeLayout(false);
            mainMenuStrip.PerformLayout();
            this.dwgContextMenu.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusNode.ResumeLayout(false);
            this.statusNode.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).EndInit();
            this.splitContainer3.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ContextMenuStrip dwgContextMenu;
        private System.Windows.Forms.ToolStripMenuItem recognizeMenuItem;
        private System.Windows.Forms.CheckBox toggleModeButton;
        private System.Windows.Forms.ToolStripMenuItem publicationMenuItem;
        private System.Windows.Forms.ToolStripButton tbPublication;
        private System.Windows.Forms.ToolStripMenuItem exportMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveMenuItem;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem главноеМенюToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem menuItemSettings;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem MenuItemPublication;
        private System.Windows.Forms.ToolStripMenuItem menuItemPaletteSwitch;
        private System.Windows.Forms.ToolStripMenuItem menuItemEditStamps;
        private System.Windows.Forms.StatusStrip statusNode;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.ToolStripMenuItem видToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem MenuItemFD;
        private System.Windows.Forms.ToolStripMenuItem MenuItemFull;
        private System.Windows.Forms.ToolStripMenuItem MenuItemOD;
        private System.Windows.Forms.ToolStripButton tbFull;
        private System.Windows.Forms.ToolStripButton tbFD;
        private System.Windows.Forms.ToolStripButton tbOD;
        private System.Windows.Forms.ToolStripMenuItem PrintSettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem7;
        private System.Windows.Forms.ToolStripMenuItem MenuItemExpotDocPdf;
        private System.Windows.Forms.ToolStripMenuItem MenuItemExportAllPDF;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem MenuItemExportDocDwg;
        private System.Windows.Forms.ToolStripMenuItem MenuItemExportAllDocsDwg;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem MenuItemExportFileDwg;
        private System.Windows.Forms.ToolStripMenuItem MenuItemExportAllFilesDwg;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem PrintToolStripMenuItem;
        private System.Windows.Forms.ToolStripDropDownButton toolStripGifAnimator;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.PropertyGrid docPropsGrid;
        private System.Windows.Forms.SplitContainer splitContainer3;
    }
}
