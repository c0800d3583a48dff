/*
 * Lets the user pick where documents go: a folder in the plugin's project tree, or a path in a
 * section tree built from SectionNames.FullNames. The choice lives as a backslash-separated path
 * in the read-only text box behind Value. On load the project root is added, the section tree is
 * built, and any path already in Value is walked node by node, loading folders lazily on the way.
 * The OK handler copies the selected object's id into pluginDocument and trims the root segment
 * from the path.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LogicPlugin
{
    public partial class sectionForm : Form
    {

        /// <summary>
        /// The text box is the single store of the chosen path: a value set before Load is walked
        /// to preselect a node, and after OK it holds the result.
        /// </summary>
        public string Value
        {
            get { return selectedNodeTextBox.Text; }
            set { selectedNodeTextBox.Text = value; }
        }

        public bool autoSectionChoice;
        CommonPlugin.AbstractPlugin Plugin;
        public string SectionAuto;
        public PluginDocument pluginDocument;

        /// <summary>
        /// True while Load sets the form up, so UpdateUI keeps the selection and text that the path
        /// walk just produced instead of clearing them.
        /// </summary>
        bool initialize = true;

        public sectionForm(CommonPlugin.AbstractPlugin _plugin, bool autoSection)
        {
            Plugin = _plugin;
            autoSectionChoice = false;
            InitializeComponent();
        }

        private void sectionForm_Load(object sender, EventArgs e)
        {
            // The root has to be present before isCurrentFolder, which walks from the top-level
            // nodes.
            projectTreeView.Nodes.Add(Plugin.LoadProject());
            LoadAutoTree();
            autoSectionChoice = false;
            if (!autoSectionChoice)
            {
                isCurrentFolder();
            }
            initialize = true;
            // Setting Checked to the value it already has raises no CheckedChanged, so UpdateUI is
            // called directly in that case. With the auto button unchecked by default and
            // autoSectionChoice false, this direct call is the one taken.
            bool checkValue = radioButtonAuto.Checked == autoSectionChoice;
            radioButtonAuto.Checked = autoSectionChoice;
            radioButtonCurrentFolder.Checked = !autoSectionChoice;
            if (checkValue) UpdateUI();
            initialize = false;
            buttonOK.Enabled = true;
        }

        /// <summary>
        /// Walks the project tree along the segments of Value, expanding each match, and selects
        /// the last node only if every segment was found; otherwise returns false and leaves the
        /// current selection.
        /// </summary>
        bool isCurrentFolder()
        {
            // The segments are taken once here because each expansion that loads children also
            // selects the node, and AfterSelect then rewrites Value.
            var split = Value.Split(new[] { '\\' });

            var nodes = projectTreeView.Nodes;
            TreeNode selectedNode = null;

            for (int i = 0; i < split.Length; i++)
            {

                TreeNode[] findedNodes = null;
                if (nodes.Count > 0)
                {
                    findedNodes = nodes.Cast<TreeNode>().Where(r => r.Text == split[i]).ToArray();
                }
                var foundedNewNodes = (findedNodes != null);
                if (foundedNewNodes) foundedNewNodes = findedNodes.Length > 0;
                // Paths may omit the project root: for "A\B" under a single root "P", "A" is not
                // among [P], so the loop steps into P's children and retries segment 0 without
                // consuming it.
                if (i == 0 && !foundedNewNodes && nodes.Count == 1)
                {
                    i--;
                    // Calling the handler directly loads the children of an unloaded folder so the
                    // next segment can be matched.
                    projectTreeView_AfterExpand(null, new TreeViewEventArgs(nodes[0]));
                    nodes = nodes[0].Nodes;
                    continue;
                }
                if (foundedNewNodes)
                {
                    projectTreeView_AfterExpand(null, new TreeViewEventArgs(findedNodes[0]));
                    selectedNode = findedNodes[0];
                    nodes = findedNodes[0].Nodes;
                }
                else
                {
                    return false;
                }
            }
            projectTreeView.SelectedNode = selectedNode;
            projectTreeView.Select();
            return true;
        }

        /// <summary>
        /// Same walk as isCurrentFolder but over the static section tree, so no lazy loading and no
        /// root skipping.
        /// </summary>
        bool isAutoSection()
        {
            var split = Value.Split(new char[] { '\\' });

            var nodes = treeViewAuto.Nodes;
            TreeNode selectedNode = null;

            for (int i = 0; i < split.Length; i++)
            {
                TreeNode[] findedNodes = null;
                if (nodes.Count > 0)
                {
                    findedNodes = nodes.Cast<TreeNode>().Where(r => r.Text == split[i]).ToArray();
                }
                var foundedNewNodes = (findedNodes != null);
                if (foundedNewNodes) foundedNewNodes = findedNodes.Length > 0;
                if (foundedNewNodes)
                {
                    selectedNode = findedNodes[0];
                    nodes = findedNodes[0].Nodes;
                }
                else
                {
                    return false;
                }
            }
            treeViewAuto.SelectedNode = selectedNode;
            treeViewAuto.Select();
            return true;
        }

        /// <summary>
        /// Merges every path into one tree, reusing nodes for shared prefixes: "A\B" and "A\C" give
        /// one "A" with children "B" and "C". When several siblings share a name, the first one is
        /// reused.
        /// </summary>
        private void LoadAutoTree()
        {
            foreach (var item in SectionNames.FullNames)
            {
                var nodes = treeViewAuto.Nodes;

                var split = item.Value.Split(new[] { '\\' });

                for (int i = 0; i < split.Length; i++)
                {
                    TreeNode[] findedNodes = null;
                    if (nodes.Count > 0)
                    {
                        findedNodes = nodes.Cast<TreeNode>().Where(r => r.Text == split[i]).ToArray();
                    }
                    var foundedNewNodes = (findedNodes != null);
                    if (foundedNewNodes) foundedNewNodes = findedNodes.Length > 0;
                    if (foundedNewNodes)
                    {
                        nodes = findedNodes[0].Nodes;
                    }
                    else
                    {
                        var newNode = new TreeNode(split[i]);
                        nodes.Add(newNode);
                        nodes = newNode.Nodes;
                    }
                }
            }
        }

        private void projectTreeView_AfterExpand(object sender, TreeViewEventArgs e)
        {
            CommonPlugin.PluginFolderTreeNode pluginFolderTreeNode = e.Node as CommonPlugin.PluginFolderTreeNode;
            // Only folder nodes not yet loaded are filled. Their existing children are cleared
            // before LoadSections adds the real ones.
            if (pluginFolderTreeNode != null && pluginFolderTreeNode.Loaded == false)
            {
                projectTreeView.BeginUpdate();
                pluginFolderTreeNode.Nodes.Clear();
                Plugin.LoadSections(pluginFolderTreeNode, null);
                projectTreeView.EndUpdate();
                // Selecting the folder raises AfterSelect, which updates the path text.
                projectTreeView.SelectedNode = pluginFolderTreeNode;
            }
        }

        private void projectTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            CommonPlugin.PluginFolderTreeNode pluginFolderTreeNode = e.Node as CommonPlugin.PluginFolderTreeNode;
            checkSelectedNode(pluginFolderTreeNode);
        }

        /// <summary>
        /// Joins node texts from the root down: root "P", child "A", grandchild "B" gives "P\A\B",
        /// so the result always starts with the root segment.
        /// </summary>
        public string GetFullPath(TreeNode _node)
        {
            if (_node.Parent != null)
            {
                return (GetFullPath(_node.Parent)) + "\\" + _node.Text;
            }
            return _node.Text;
        }

        /// <summary>
        /// Only folder nodes count as a location; any other node, or none, shows the prompt text
        /// and disables OK.
        /// </summary>
        private void checkSelectedNode(CommonPlugin.PluginFolderTreeNode _pluginFolderTreeNode)
        {
            if (_pluginFolderTreeNode != null)
            {
                selectedNodeTextBox.Text = GetFullPath(_pluginFolderTreeNode);
                buttonOK.Enabled = true;
                return;
            }
            else
            {
                selectedNodeTextBox.Text = "Задайте путь размещения";
                buttonOK.Enabled = false;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Cleared first so a stale parent id never survives, including when the auto tree is
            // in use.
            if (pluginDocument != null) pluginDocument.parentUid = string.Empty;
            if (radioButtonCurrentFolder.Checked)
            {
                var stringLastFolder = (this.selectedNodeTextBox.Text);

                // The first separator ends the root segment that GetFullPath put in front.
                var indexOfLastFolderSeparator = stringLastFolder.IndexOf('\\');
                var showNames = true;
                if (pluginDocument != null)
                {
                    var pluginTreeNode = projectTreeView.SelectedNode as CommonPlugin.PluginTreeNode;
                    var pluginObject = (pluginTreeNode != null ? pluginTreeNode.DBItem : null) as LogicPlugin.PluginObject;
                    if (pluginObject != null)
                    {
                        // A document target is stored as ProductID; any other object becomes the
                        // parent folder through parentUid.
                        if (pluginObject.Type == "Document")
                        {
                            pluginDocument.parentUid = string.Empty;
                            pluginDocument.ProductID = pluginObject.GetUniquieId();
                            // A document directly under the root (exactly one separator, as in
                            // "P\Doc") keeps its full text.
                            if (indexOfLastFolderSeparator > 0 && indexOfLastFolderSeparator == stringLastFolder.LastIndexOf('\\'))
                            {
                                showNames = false;
                            }
                            
                        }
                        else
                        {
                            pluginDocument.parentUid = pluginObject.GetUniquieId();
                            pluginDocument.ProductID = string.Empty;
                        }
                    }
                }
                // Drops the root segment: "P\A\B" becomes "A\B". A path with no separator is left
                // as is.
                if (indexOfLastFolderSeparator > 0)
                {
                    if (showNames)
                    {
                        selectedNodeTextBox.Text = this.selectedNodeTextBox.Text.Substring(indexOfLastFolderSeparator +1);
                    }


                }
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Enables the tree that matches the checked radio button and greys out the other. Reading
        /// Nodes[0] assumes the enabled tree has at least one node. After setup it also clears the
        /// selection and resets the text to the prompt, so OK stays disabled until a new pick.
        /// </summary>
        private void UpdateUI()
        {

            if (radioButtonAuto.Checked)
            {
                projectTreeView.Enabled = false;
                treeViewAuto.Enabled = true;
                if (!initialize)
                {
                    treeViewAuto.SelectedNode = null;
                }
                projectTreeView.BackColor = System.Drawing.Color.LightGray;
                treeViewAuto.BackColor = treeViewAuto.Nodes[0].BackColor;
            }
            else
            {
                projectTreeView.Enabled = true;
                treeViewAuto.Enabled = false;
                if (!initialize)
                {
                    projectTreeView.SelectedNode = null;
                }
                // Net effect: the auto tree turns grey, and the project tree takes its root node's
                // colour.
                treeViewAuto.BackColor = projectTreeView.BackColor = System.Drawing.Color.LightGray;
                    projectTreeView.BackColor = projectTreeView.Nodes[0].BackColor;
            }

            if (!initialize)
            {
                checkSelectedNode(null);
            }
        }

        private void radioButtonAuto_CheckedChanged(object sender, EventArgs e)
        {
            UpdateUI();

        }

        private void treeViewAuto_AfterSelect(object sender, TreeViewEventArgs e)
        {
            selectedNodeTextBox.Text = GetFullPath(e.Node);
            buttonOK.Enabled = true;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Checking the radio first matters: its CheckedChanged runs UpdateUI, which resets the
            // text box, so Value must be set afterwards. The walk then selects the node, and
            // AfterSelect writes the full path back.
            radioButtonAuto.Checked = true;
            Value = SectionAuto;
            isAutoSection();
            buttonOK.Enabled = true;
        }




    }

}
