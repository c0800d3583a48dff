/*
 * Drives the plug-in's Windows Forms dialogs against the test HostPlugin: the main file tree
 * window, the section picker and the settings dialog. Each test shows a form, pumps messages with
 * Application.DoEvents so its load handlers run, and works its controls found by name. It then
 * checks what reached the host's saved settings, the document or the config file. Parallel test
 * runs are turned off for the whole assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonPlugin;
using CoreCom;
using DataBaseCom;
using LogicPlugin;
using RecognizeInterface;
using RecognizeLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LogicPlugin.Tests
{
    public class FormsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh random folder under
        /// the temp path, and Dispose deletes it recursively.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public FormsTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        string Drawing(string name)
        {
            string path = Path.Combine(dir, name);
            // The file only has to exist for the host to list it; putting the name in the content
            // makes each file's bytes differ.
            File.WriteAllText(path, "AC1027 " + name);
            return path;
        }

        /// <summary>
        /// Searches the whole control tree by name, and Single throws unless exactly one control
        /// matches, so a renamed or duplicated control fails the test.
        /// </summary>
        static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// ToolStrip items are not controls, so Controls.Find cannot reach them. This walks the
        /// controls depth-first and searches the Items of each ToolStrip, returning the first match
        /// or null.
        /// </summary>
        static ToolStripItem FindItem(Control root, string name)
        {
            foreach (Control c in root.Controls)
            {
                ToolStripItem item = c is ToolStrip ? ((ToolStrip)c).Items.Find(name, true).FirstOrDefault() : FindItem(c, name);
                if (item != null) return item;
            }
            return null;
        }

        static Plugin2DocumentTreeNode Document(string code, string sheet, StateDTN state, string section)
        {
            // The node text comes from EvalName of the code and the sheet; the code, sheet number,
            // section and check state are then set on the node's pluginDocument.
            Plugin2DocumentTreeNode d = new Plugin2DocumentTreeNode(DocumentTreeNode.EvalName(code, sheet), 7, new AreaInfo(0, 420, 0, 297), 1, 1, 0, 0);
            PluginTreeBuilder.FillDocument("Обозначение документа", code, d.pluginDocument);
            PluginTreeBuilder.FillDocument("Лист", sheet, d.pluginDocument);
            d.pluginDocument.Section = section;
            d.state = state;
            return d;
        }

        /// <summary>Recognition results of a drawing as an earlier session saved them in the host.</summary>
        static string SavedResults(string file)
        {
            // The node's DBItem is the path, which HostFile.GetFileName returns and which the host
            // also uses as the settings key.
            HostPlugin.HostFile node = new HostPlugin.HostFile { DBItem = file };
            LayoutTreeNode layout = new LayoutTreeNode(7, "Model");
            layout.AddDocumentArea(7, new AreaInfo(0, 841, 0, 594), true);
            node.Nodes.Add(layout);
            layout.Nodes.Add(Document("12-01-АР", "1", StateDTN.CheckedColor, "Архитектурные решения"));
            layout.Nodes.Add(Document("12-01-АР", "2", StateDTN.Unchecked, ""));
            // FileSerializeNode turns the whole file subtree, with its layout and documents, into
            // the string the host stores for that file.
            return new FileSerializeNode(node).Serialize();
        }

        [Fact]
        public void MainWindowRestoresSavedResultsRecognisesNewFilesAndSavesOnClose()
        {
            string plan = Drawing("plan.dwg"), facade = Drawing("facade.dwg");
            HostPlugin host = new HostPlugin(plan, facade);
            // Only plan.dwg has stored results: it should be restored, while facade.dwg is loaded
            // without them.
            host.settings[plan] = SavedResults(plan);
            PluginConfig config = new PluginConfig { configPath = Path.Combine(dir, "config.xml") };

            using (fileTreeForm form = new fileTreeForm(host, config))
            {
                form.Show();
                Application.DoEvents();

                // Nodes[0] is the root from LoadSource, and its first child is the Чертежи folder
                // that LoadContent adds.
                PluginFileTreeNode[] files = form.fileTreeView.Nodes[0].Nodes[0].Nodes.Cast<PluginFileTreeNode>().ToArray();
                // The files come out sorted by name, not in the order the host listed them.
                Assert.Equal(new[] { "facade.dwg", "plan.dwg" }, files.Select(f => f.Text));
                PluginFileTreeNode planNode = files[1], facadeNode = files[0];
                // A file with saved results waits in WaitEdit and is not recognised again.
                Assert.Equal(StateRecognize.WaitEdit, planNode.State);
                Assert.True(facadeNode.Loaded);

                LayoutTreeNode layout = Assert.IsType<LayoutTreeNode>(Assert.Single(planNode.Nodes));
                // The restored layout keeps its saved area, 841 wide, and not the 420-wide area of
                // its documents.
                Assert.Equal(841, layout.Area.boundUpperX);
                Plugin2DocumentTreeNode[] docs = layout.Nodes.Cast<Plugin2DocumentTreeNode>().ToArray();
                Assert.Equal(new[] { "12-01-АР [Лист - 1]", "12-01-АР [Лист - 2]" }, docs.Select(d => d.Text));
                // As ints, CheckedColor is 1 and Unchecked is 0.
                Assert.Equal(new[] { 1, 0 }, docs.Select(d => (int)d.state));
                Assert.Equal("12-01-АР", docs[0].pluginDocument.Code);
                Assert.Equal(1, docs[0].pluginDocument.Page);
                // One checked document with a section: publication is open.
                Assert.True(FindItem(form, "tbPublication").Enabled);

                // The group box gives every document its state.
                Find<ColorCheckBox>(form, "checkBoxCommonSelect").state = StateDTN.CheckedMonochrome;
                Assert.All(docs, d => Assert.Equal(StateDTN.CheckedMonochrome, d.state));
                Assert.All(docs, d => Assert.True(d.Checked));

                // Closing the form writes the results back through SaveRecognizedSettings, which
                // the host stores in settings.
                form.Close();
            }

            FileSerializeNode saved = FileSerializeNode.Deserialize(host.settings[plan]);
            // Both documents were set to CheckedMonochrome through the group box, so both are
            // saved with state byte 2, and the first keeps its section.
            Assert.Equal(new byte[] { 2, 2 }, saved.layouts.Single().documents.Select(d => d.state));
            Assert.Equal("Архитектурные решения", ((DocumentSerializeNode)saved.layouts[0].documents[0]).pds.sec);
        }

        [Fact]
        public void SectionIsChosenFromTheProjectTreeEvenForTheAutomaticOne()
        {
            HostPlugin host = new HostPlugin();
            PluginDocument doc = new PluginDocument { Section = "Раздел АР" };
            using (sectionForm form = new sectionForm(host, false) { pluginDocument = doc })
            {
                // Value is set before Show; once the form loads, the project tree has the folder
                // named by Value selected and the automatic option off.
                form.Value = doc.Section;
                form.Show();
                Application.DoEvents();
                Assert.False(Find<RadioButton>(form, "radioButtonAuto").Checked);
                TreeView project = Find<TreeView>(form, "projectTreeView");
                Assert.Equal("Раздел АР", project.SelectedNode.Text);

                Find<Button>(form, "buttonOK").PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal("Раздел АР", form.Value);
                // Confirming stores the ProductID of the chosen folder, s1 in the test host, as
                // parentUid, and leaves ProductID empty.
                Assert.Equal("s1", doc.parentUid);
                Assert.Equal("", doc.ProductID);
            }

            // The automatic placement stays off (its controls are hidden): a document in the
            // automatic section is placed in a folder of the project tree too.
            doc = new PluginDocument { Section = "Архитектурные решения", SectionAuto = "Архитектурные решения" };
            // The second argument is true here because the section equals the automatic one.
            using (sectionForm form = new sectionForm(host, doc.Section == doc.SectionAuto) { pluginDocument = doc })
            {
                form.Value = doc.Section;
                form.Show();
                Application.DoEvents();
                Assert.False(Find<RadioButton>(form, "radioButtonAuto").Checked);
                TreeView project = Find<TreeView>(form, "projectTreeView");
                Assert.True(project.Enabled);

                // Picks the first folder under the project root, Раздел АР, by hand.
                project.SelectedNode = project.Nodes[0].Nodes[0];
                Find<Button>(form, "buttonOK").PerformClick();
                Assert.Equal("Раздел АР", form.Value);
                Assert.Equal("s1", doc.parentUid);
            }
        }

        /// <summary>A host whose folder is still loading when the window is shown.</summary>
        class LoadingHost : HostPlugin
        {
            public override void LoadContent(PluginTreeNode _rootNode, OnCreatePluginNode _onCreatePluginNode = null, bool _folder = false)
            {
                // Only the folder call does anything: it adds a loaded folder whose only child is
                // a placeholder, so no file node ever appears.
                if (!_folder) return;
                PluginFolderTreeNode folder = new PluginFolderTreeNode { Text = "Чертежи", Loaded = true };
                folder.Nodes.Add(new PluginFolderTreeNode { Text = "загрузка..." });
                _rootNode.Nodes.Add(folder);
            }
        }

        [Fact]
        public void WindowClosedWhileAFolderIsStillLoadingSavesNothing()
        {
            HostPlugin host = new LoadingHost();
            PluginConfig config = new PluginConfig { configPath = Path.Combine(dir, "config.xml") };
            using (fileTreeForm form = new fileTreeForm(host, config))
            {
                form.Show();
                Application.DoEvents();
                form.Close();
                Assert.True(form.IsDisposed);
            }
            // No file was loaded, so closing the window saves nothing to the host.
            Assert.Empty(host.settings);
        }

        [Fact]
        public void SettingsEditedInTheDialogAreSavedAndReadBack()
        {
            string file = Path.Combine(dir, "cfg", "PilotUser.config.xml");
            PluginConfig config = PluginConfig.InitialConfig(PluginConfig.PluginType.PilotUser, file);
            config.fontsPath = ".\\Fonts";
            // A typeView of 2 shows in the dialog as the vector radio button being checked.
            config.typeView = 2;

            using (PIConfigForm form = new PIConfigForm())
            {
                // The dialog edits its own tmpConfig; config changes only when Change is called
                // after OK.
                form.tmpConfig.Copy(config);
                form.Show();
                Application.DoEvents();
                Assert.Equal(".\\Fonts", form.fontsPathBox.Text);
                Assert.True(form.vectorRadioButton.Checked);
                form.bitmapRadioButton.Checked = true;
                Find<CheckBox>(form, "checkBoxAutoClosePlugin").Checked = true;
                form.btnOK.PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
                // After Change the edits reach the file, because the fresh InitialConfig below
                // reads them back.
                config.Change(form.tmpConfig);
            }

            PluginConfig read = PluginConfig.InitialConfig(PluginConfig.PluginType.PilotUser, file);
            Assert.True(read.printBitmap);
            Assert.True(read.autoclose);
            Assert.Equal(2, read.typeView);
            // The relative fonts path is resolved against the plug-in's location directory.
            Assert.Equal(Path.Combine(PluginConfig.GetLocationDirectory(), "Fonts"), read.absoluteFontsPath);

            // For a file cut short with a non-numeric typeView, the asserted typeView is 0 and no
            // exception is thrown.
            File.WriteAllText(file, "<PluginConfig><typeView>x</typeView>");
            Assert.Equal(0, PluginConfig.InitialConfig(PluginConfig.PluginType.PilotUser, file).typeView);
        }
    }
}
