// Stand-in for Ookii.Dialogs.Wpf's VistaFolderBrowserDialog: hands on to the framework's
// Windows Forms folder browser, which shows the same choice.
using System;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; } = "";
        /// <summary>
        /// This flag is ignored here; in Ookii it shows the Description as the dialog's title.
        /// </summary>
        public bool UseDescriptionForTitle { get; set; }
        public bool ShowNewFolderButton { get; set; } = true;
        public Environment.SpecialFolder RootFolder { get; set; } = Environment.SpecialFolder.Desktop;
        public string SelectedPath { get; set; } = "";

        public bool? ShowDialog()
        {
            using (var d = new System.Windows.Forms.FolderBrowserDialog { Description = Description, ShowNewFolderButton = ShowNewFolderButton, RootFolder = RootFolder, SelectedPath = SelectedPath })
            {
                bool ok = d.ShowDialog() == System.Windows.Forms.DialogResult.OK;
                if (ok) SelectedPath = d.SelectedPath;
                return ok;
            }
        }
    }
}
