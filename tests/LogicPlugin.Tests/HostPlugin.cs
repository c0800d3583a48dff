/*
 * Implements the AbstractPlugin host contract in memory for the form tests. LoadSource returns a
 * bare root, and LoadContent hangs one folder of HostFile nodes on it, one for each path given.
 * LoadProject builds a fixed project tree with two child folders, each carrying a kind and a
 * ProductID. Recognition results live in a dictionary keyed by the file object, exports are
 * collected in a list, and FindDocument and ExportDocument call their callbacks at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CommonPlugin;
using LogicPlugin;

namespace LogicPlugin.Tests
{
    /// <summary>
    /// The host's side of the plug-in, as the document-management program hands it in: a project
    /// with one folder of drawings on disk, their saved recognition results, and a section tree.
    /// </summary>
    class HostPlugin : AbstractPlugin
    {
        public class HostFile : PluginFileTreeNode
        {
            /// <summary>
            /// The file's DBItem must be its path string, or this cast throws.
            /// </summary>
            public override string GetFileName() { return (string)DBItem; }
        }

        public class HostFolder : PluginObject
        {
            public string kind;
            /// <summary>
            /// Type reports whatever kind the test set, such as Project, Section or Document in
            /// LoadProject.
            /// </summary>
            public override string Type { get { return kind; } }
        }

        /// <summary>
        /// Keyed by the file object handed to Get/SaveRecognizedSettings; the tests use the path
        /// string as the key.
        /// </summary>
        public readonly Dictionary<object, string> settings = new Dictionary<object, string>();
        public readonly List<PluginDocumentTreeNode> exported = new List<PluginDocumentTreeNode>();
        public readonly string[] files;

        public HostPlugin(params string[] _files) { files = _files; }

        public override PluginTreeNode LoadSource()
        {
            return new PluginFolderTreeNode { Text = "Проект" };
        }

        public override void LoadContent(PluginTreeNode _rootNode, OnCreatePluginNode _onCreatePluginNode = null, bool _folder = false)
        {
            PluginFolderTreeNode folder = new PluginFolderTreeNode { Text = "Чертежи", Loaded = true };
            _rootNode.Nodes.Add(folder);
            foreach (string f in files)
            {
                HostFile file = new HostFile { Text = Path.GetFileName(f), DBItem = f };
                folder.Nodes.Add(file);
                // The callback runs once for each file, right after that file is added, in the
                // order of the files array.
                if (_onCreatePluginNode != null) _onCreatePluginNode(file);
            }
        }

        public override PluginTreeNode LoadProject()
        {
            // These ProductIDs are what the section dialog copies into a document's parentUid when
            // a folder is chosen.
            PluginFolderTreeNode root = new PluginFolderTreeNode { Text = "Проект", Loaded = true, DBItem = new HostFolder { kind = "Project", ProductID = "p0" } };
            root.Nodes.Add(new PluginFolderTreeNode { Text = "Раздел АР", Loaded = true, DBItem = new HostFolder { kind = "Section", ProductID = "s1" } });
            root.Nodes.Add(new PluginFolderTreeNode { Text = "Документ 5", Loaded = true, DBItem = new HostFolder { kind = "Document", ProductID = "d5" } });
            return root;
        }

        public override void LoadSections(PluginTreeNode _rootNode, OnCreatePluginNode _onCreatePluginNode = null) { }

        public override TreeNode getSectionTreeBottom(PluginFileTreeNode _fileNode, object _doc) { return null; }

        public override void ExportDocument(PluginDocumentTreeNode _documentNode, OnExported _onExported = null, string changeReason = "")
        {
            exported.Add(_documentNode);
            // The export is recorded and reported done at once with a null error.
            if (_onExported != null) _onExported(null, _documentNode);
        }

        public override void FindDocument(object _pluginDocument, string _code, OnFoundDocument _onFoundDocument)
        {
            // Every lookup answers at once, found, with an empty set of fields.
            _onFoundDocument(_pluginDocument, new Dictionary<string, string>());
        }

        public override string GetRecognizedSettings(object _file)
        {
            string s;
            // A file with nothing saved yields an empty string, not null.
            return settings.TryGetValue(_file, out s) ? s : string.Empty;
        }

        public override void SaveRecognizedSettings(object _file, string _settings)
        {
            settings[_file] = _settings;
        }
    }
}
