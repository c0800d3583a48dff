/*
 * Shows the publication settings in a single grid that is moved between three tabs. The selected
 * tab index is used as the settings prefix id, which picks both the rows to list and the drop-down
 * choices for the value column. The grid is refilled when the form is first shown, after
 * auto-fill, and whenever the grid moves to another tab. Editing a value cell writes straight into
 * GlobalPublication.settings.settings, and the close button saves those settings and closes the
 * form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace PilotIcePlugin
{
    public partial class FormSAPSettings : Form
    {
        public FormSAPSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clears the rows and the combo list, then picks the choices for the tab: 0 lists every
        /// type name from TypeHelper.Types, and 1 and 2 list the attributes of the type stored in
        /// the "Document" or "Section" setting. Any other id leaves the list null. Rows are then
        /// added as description, value and index, with the index going into the hidden third
        /// column.
        /// </summary>
        private void FillValues(byte _prefixId)
        {
            dataGridViewSettings.Rows.Clear();
            (dataGridViewSettings.Columns[1] as DataGridViewComboBoxColumn).DataSource = null;

            switch (_prefixId)
            {
                case 0:
                    (dataGridViewSettings.Columns[1] as DataGridViewComboBoxColumn).DataSource = TypeHelper.Types;
                    break;
                case 1:
                    (dataGridViewSettings.Columns[1] as DataGridViewComboBoxColumn).DataSource = GlobalPublication.settings.GetAttributes(GlobalPublication.settings.GetValue("Document", 0));
                    break;
                case 2:
                    (dataGridViewSettings.Columns[1] as DataGridViewComboBoxColumn).DataSource = GlobalPublication.settings.GetAttributes(GlobalPublication.settings.GetValue("Section", 0));
                    break;
            }

            // Rows.Add copies the array's values into new cells, so one array can be reused for
            // every setting.
            string[] tmp = new string[3];
            GlobalPublication.settings.GetSettings(_prefixId).ForEach(st =>
                {
                    tmp[0] = st.description;
                    tmp[1] = st.value;
                    tmp[2] = st.index.ToString();
                    dataGridViewSettings.Rows.Add(tmp);
                });
        }

        private void FormSAPSettings_Shown(object sender, EventArgs e)
        {
            FillValues((byte)tabControlSettings.SelectedIndex);
        }

        private void buttonAutoFill_Click(object sender, EventArgs e)
        {
            GlobalPublication.settings.AutoFillTypes();
            FillValues((byte)tabControlSettings.SelectedIndex);
        }

        private void dataGridViewSettings_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Empty value cells are skipped. The hidden column holds the setting's index in the
            // full settings list, not the row number, because each tab shows only part of that
            // list.
            if (dataGridViewSettings[1, e.RowIndex].Value != null)
            {
                GlobalPublication.settings.settings[Convert.ToInt32(dataGridViewSettings[2, e.RowIndex].Value)].value = dataGridViewSettings[1, e.RowIndex].Value.ToString();
            }
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            GlobalPublication.settings.SaveSettings();
        }

        private void tabControlSettings_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only one grid exists. If it is not on the selected page, it is detached from
            // whichever page holds it, added to the selected page and refilled. If it is already
            // there, nothing is refilled.
            if (!tabControlSettings.TabPages[tabControlSettings.SelectedIndex].Controls.Contains(dataGridViewSettings))
            {
                for (int ind = 0; ind < tabControlSettings.TabCount; ind++)
                {
                    if (tabControlSettings.TabPages[ind].Controls.Contains(dataGridViewSettings))
                    {
                        tabControlSettings.TabPages[ind].Controls.Remove(dataGridViewSettings);
                    }
                }
                tabControlSettings.TabPages[tabControlSettings.SelectedIndex].Controls.Add(dataGridViewSettings);
                FillValues((byte)tabControlSettings.SelectedIndex);
            }
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            GlobalPublication.settings.SaveSettings();
            this.Close();
        }
    }
}
