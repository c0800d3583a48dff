/*
 * A modal settings dialog that edits the fonts folder, the bitmap-or-vector print choice and the
 * auto-close flag held in tmpConfig. When the form is shown, configShown copies tmpConfig into the
 * controls. OK copies the check box and radio buttons back through btnClick, then closes with
 * DialogResult.OK. The fonts folder is different: a confirmed folder pick writes it into tmpConfig
 * at once, so the new folder stays in tmpConfig even if the dialog is then cancelled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TeighaUtils;

namespace CoreCom
{
    public class PIConfigForm : Form
    {
        private IContainer components;

        public Button btnOK;
        public Button btnCancel;
        public OpenFileDialog openFileDialog;

        public Button btnFontsPathBox;
        public TextBox fontsPathBox;
        public Label label4;

        /// <summary>
        /// Working copy of the settings, read when the form is shown and written on OK. Replace it
        /// before showing the form, because the controls are filled from it only in the Shown
        /// event.
        /// </summary>
        public PluginConfig tmpConfig = new PluginConfig();

        public GroupBox groupBox2;
        public RadioButton vectorRadioButton;
        public RadioButton bitmapRadioButton;
        private CheckBox checkBoxAutoClosePlugin;

        public PIConfigForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Virtual so that derived forms can copy extra controls into tmpConfig. The fonts path is
        /// not set here, because the folder button has already stored it.
        /// </summary>
        protected virtual void btnClick()
        {
            tmpConfig.autoclose = checkBoxAutoClosePlugin.Checked;
            tmpConfig.printBitmap = bitmapRadioButton.Checked;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // DialogResult is set before btnClick and Close, so the caller sees OK even if a
            // derived btnClick adds work.
            DialogResult = System.Windows.Forms.DialogResult.OK;
            btnClick();
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected virtual void configShown()
        {
            fontsPathBox.Text = tmpConfig.fontsPath;
            bitmapRadioButton.Checked = tmpConfig.printBitmap;
            // The vector button is set to the opposite of the bitmap button, so exactly one of the
            // two always starts checked.
            vectorRadioButton.Checked = !tmpConfig.printBitmap;
            checkBoxAutoClosePlugin.Checked = tmpConfig.autoclose;
        }

        private void configForm_Shown(object sender, EventArgs e)
        {
            configShown();
        }

        private bool OpenFolderDialog(string _title, TextBox _textBox)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();

            folderBrowserDialog.Description = _title;
            folderBrowserDialog.ShowNewFolderButton = false;
            // The stored text goes through PathPack.pathUnpack against the plugin location
            // directory before it becomes the starting folder of the browser.
            folderBrowserDialog.SelectedPath = PathPack.pathUnpack(_textBox.Text, PluginConfig.GetLocationDirectory());
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                _textBox.Text = folderBrowserDialog.SelectedPath;
                return true;
            }

            return false;
        }

        private bool OpenFileDialog(string _title, string _filter, TextBox _textBox)
        {
            openFileDialog.Title = _title;
            openFileDialog.Filter = _filter;
            // Path.GetDirectoryName and Path.GetFileName can throw on malformed text. The empty
            // catch then lets the dialog open with whatever InitialDirectory and FileName it
            // already had.
            try 
	        {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(PathPack.pathUnpack(_textBox.Text, PluginConfig.GetLocationDirectory()));
                openFileDialog.FileName = Path.GetFileName(_textBox.Text);
	        }
	        catch (Exception)
	        {   
	        }
            if (DialogResult.OK == openFileDialog.ShowDialog())
            {
                _textBox.Text = openFileDialog.FileName;
                return true;
            }

            return false;
        }

        private void btnFontsPathBox_Click(object sender, EventArgs e)
        {
            if (OpenFolderDialog("Выберите папку хранения шрифтов", fontsPathBox))
            {
                // The chosen absolute folder is passed back through PathPack.pathPack against the
                // same location directory before it is shown and stored.
                fontsPathBox.Text = PathPack.pathPack(fontsPathBox.Text, PluginConfig.GetLocationDirectory());
                tmpConfig.fontsPath = fontsPathBox.Text;
            }
        }
 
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
            this.label4 = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.btnFontsPathBox = new System.Windows.Forms.Button();
            this.fontsPathBox = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.vectorRadioButton = new System.Windows.Forms.RadioButton();
            this.bitmapRadioButton = new System.Windows.Forms.RadioButton();
            this.checkBoxAutoClosePlugin = new System.Windows.Forms.CheckBox();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();

            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(11, 6);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(146, 13);
            this.label4.TabIndex = 12;
            this.label4.Text = "Путь к хранилищу шрифтов";

            this.btnOK.Location = new System.Drawing.Point(299, 112);
            this.btnOK.Margin = new System.Windows.Forms.Padding(2);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(82, 26);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "Сохранить";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);

            this.btnCancel.Location = new System.Drawing.Point(385, 112);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(82, 26);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);

            this.openFileDialog.FileName = "openFileDialog1";
            this.openFileDialog.RestoreDirectory = true;

            this.btnFontsPathBox.Location = new System.Drawing.Point(390, 25);
            this.btnFontsPathBox.Margin = new System.Windows.Forms.Padding(2);
            this.btnFontsPathBox.Name = "btnFontsPathBox";
            this.btnFontsPathBox.Size = new System.Drawing.Size(77, 20);
            this.btnFontsPathBox.TabIndex = 11;
            this.btnFontsPathBox.Text = "Выбрать...";
            this.btnFontsPathBox.UseVisualStyleBackColor = true;
            this.btnFontsPathBox.Click += new System.EventHandler(this.btnFontsPathBox_Click);

            this.fontsPathBox.Location = new System.Drawing.Point(11, 26);
            this.fontsPathBox.Margin = new System.Windows.Forms.Padding(2);
            this.fontsPathBox.Name = "fontsPathBox";
            this.fontsPathBox.ReadOnly = true;
            this.fontsPathBox.Size = new System.Drawing.Size(376, 20);
            this.fontsPathBox.TabIndex = 10;
            this.fontsPathBox.WordWrap = false;

            this.groupBox2.Controls.Add(this.vectorRadioButton);
            this.groupBox2.Controls.Add(this.bitmapRadioButton);
            this.groupBox2.Location = new System.Drawing.Point(9, 57);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(456, 50);
            this.groupBox2.TabIndex = 17;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Настройки печати. Использовать:";

            this.vectorRadioButton.AutoSize = true;
            this.vectorRadioButton.Location = new System.Drawing.Point(198, 19);
            this.vectorRadioButton.Name = "vectorRadioButton";
            this.vectorRadioButton.Size = new System.Drawing.Size(125, 17);
            this.vectorRadioButton.TabIndex = 1;
            this.vectorRadioButton.TabStop = true;
            this.vectorRadioButton.Text = "Векторная графика"; 
            this.vectorRadioButton.UseVisualStyleBackColor = true;

            this.bitmapRadioButton.AutoSize = true;
            this.bitmapRadioButton.Location = new System.Drawing.Point(5, 19);
            this.bitmapRadioButton.Name = "bitmapRadioButton";
            this.bitmapRadioButton.Size = new System.Drawing.Size(150, 17);
            this.bitmapRadioButton.TabIndex = 0;
            this.bitmapRadioButton.TabStop = true;
            this.bitmapRadioButton.Text = "Растровое изображение"; 
            this.bitmapRadioButton.UseVisualStyleBackColor = true;

            this.checkBoxAutoClosePlugin.AutoSize = true;
            this.checkBoxAutoClosePlugin.Location = new System.Drawing.Point(14, 118);
            this.checkBoxAutoClosePlugin.Name = "checkBoxAutoClosePlugin";
            this.checkBoxAutoClosePlugin.Size = new System.Drawing.Size(252, 17);
            this.checkBoxAutoClosePlugin.TabIndex = 18;
            this.checkBoxAutoClosePlugin.Text = "Закрыть плагин по завершению публикации"; 
            this.checkBoxAutoClosePlugin.UseVisualStyleBackColor = true;
             
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(473, 146);
            this.Controls.Add(this.checkBoxAutoClosePlugin);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.btnFontsPathBox);
            this.Controls.Add(this.fontsPathBox);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PIConfigForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "fileTreeForm";
            this.Shown += new System.EventHandler(this.configForm_Shown);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
