// Stand-in for the outside control library RecognizeCtrls: stamp-template forms, print settings,
// temporary folder and file dialogs. Plain forms: the stamp-template editor belongs to the
// recognition engine, which is not available.
using System;
using System.IO;
using System.Windows.Forms;

namespace RecognizeCtrls
{
    /// <summary>Where the stamp templates of an application are kept.</summary>
    public class StampsParam
    {
        public string applicationName = "";
        public string stampsPath = "";
    }

    /// <summary>Shows the stamp templates of a folder.</summary>
    public class FormStampShow : Form
    {
        public readonly string StampsPath;
        public FormStampShow(string _stampsPath) { StampsPath = _stampsPath; Text = _stampsPath; }
    }

    /// <summary>Edits the stamp templates; lists the template files of the folder.</summary>
    public class FormEditor : Form
    {
        public FormEditor(StampsParam _stampsParam)
        {
            Text = _stampsParam.applicationName;
            ListBox files = new ListBox { Dock = DockStyle.Fill };
            if (Directory.Exists(_stampsParam.stampsPath))
                foreach (string f in Directory.GetFiles(_stampsParam.stampsPath)) files.Items.Add(Path.GetFileName(f));
            Controls.Add(files);
        }
    }

    /// <summary>Printer, colour and print-to-file choice.</summary>
    public class FormPrintSettings : Form
    {
        public string currentPrinter = "";
        public bool printColor = true;
        public bool printToFile;

        readonly ComboBox printers = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        readonly CheckBox color = new CheckBox { Dock = DockStyle.Top, Text = "Цветная печать" };
        readonly CheckBox toFile = new CheckBox { Dock = DockStyle.Top, Text = "Печать в файл" };
        readonly Button ok = new Button { Dock = DockStyle.Bottom, Text = "OK", DialogResult = DialogResult.OK };

        public FormPrintSettings()
        {
            Controls.AddRange(new Control[] { ok, toFile, color, printers });
            AcceptButton = ok;
            Shown += (s, e) =>
            {
                printers.Items.Clear();
                foreach (string p in System.Drawing.Printing.PrinterSettings.InstalledPrinters) printers.Items.Add(p);
                if (!printers.Items.Contains(currentPrinter) && !string.IsNullOrEmpty(currentPrinter)) printers.Items.Add(currentPrinter);
                printers.SelectedItem = currentPrinter;
                color.Checked = printColor;
                toFile.Checked = printToFile;
            };
            FormClosed += (s, e) =>
            {
                if (DialogResult != DialogResult.OK) return;
                currentPrinter = printers.SelectedItem as string ?? currentPrinter;
                printColor = color.Checked;
                printToFile = toFile.Checked;
            };
        }
    }

    /// <summary>A temporary folder of its own, made on first use and removed by Clear.</summary>
    public class TempDirectory
    {
        string path;

        public string GetDirecotry()
        {
            if (path == null)
            {
                path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(path);
            }
            return path;
        }

        public void Clear()
        {
            if (path != null && Directory.Exists(path)) Directory.Delete(path, true);
            path = null;
        }
    }

    public static class DialogFF
    {
        /// <summary>A folder the user picks, or "" when cancelled.</summary>
        public static string SelectFolder(string _initialPath)
        {
            using (FolderBrowserDialog d = new FolderBrowserDialog { SelectedPath = _initialPath })
                return d.ShowDialog() == DialogResult.OK ? d.SelectedPath : "";
        }

        /// <summary>A file to save, or "" when cancelled.</summary>
        public static string SaveFile(string _initialDirectory, string _extension, string _fileName)
        {
            using (SaveFileDialog d = new SaveFileDialog { InitialDirectory = _initialDirectory, FileName = Path.GetFileName(_fileName), DefaultExt = _extension, AddExtension = true, Filter = "*." + _extension + "|*." + _extension })
                return d.ShowDialog() == DialogResult.OK ? d.FileName : "";
        }

        /// <summary>The name itself if no such file is in the folder, else name_2, name_3 ...</summary>
        public static string FindNoExistsFile(string _folder, string _fileName)
        {
            string name = Path.GetFileNameWithoutExtension(_fileName), ext = Path.GetExtension(_fileName), result = _fileName;
            for (int i = 2; File.Exists(Path.Combine(_folder, result)); i++) result = name + "_" + i + ext;
            return result;
        }

        public static string GetFileNameWithoutExt(string _fileName)
        {
            return Path.GetFileNameWithoutExtension(_fileName);
        }

        /// <summary>The text with characters not allowed in file names replaced by "_", plus the extension.</summary>
        public static string CreateDocumentName(string _text, string _extension)
        {
            foreach (char c in Path.GetInvalidFileNameChars()) _text = _text.Replace(c, '_');
            foreach (char c in "\\/:*?\"<>|") _text = _text.Replace(c, '_');
            return _text.Trim() + _extension;
        }
    }
}
