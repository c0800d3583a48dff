// Stand-in for the outside library CommonPlugin: the base class through which the plug-in's forms
// talk to the host program (the host's plug-in derives from it), the callbacks it takes and the
// records it hands on. Called and overridden members only.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RecognizeLib;

namespace CommonPlugin
{
    public delegate void OnCreatePluginNode(PluginTreeNode _pluginTreeNode);
    public delegate void OnExported(Exception _exception, PluginDocumentTreeNode _pluginDocumentTreeNode = null);
    public delegate void OnFoundDocument(object _pluginDocument, Dictionary<string, string> _fields);
    public delegate void OnCreateXPSNode(List<StampFieldParam> _stampFieldParams);

    /// <summary>Where a document goes in the database: section, name, sheet and parent.</summary>
    public class DataBaseParam
    {
        public string m_section = "";
        public string m_name = "";
        public string m_page = "";
        public string m_parentUid = "";
    }

    /// <summary>A document queued for printing and the host's item it comes from.</summary>
    public class TaskPrintDocument
    {
        public object DBItem;
    }

    /// <summary>The next file to recognise.</summary>
    public class GetNextFileRecognizeParam
    {
        public long productId;
        public string path = "";
        public byte state;
    }

    public abstract class AbstractPlugin
    {
        /// <summary>The root node of the files to publish.</summary>
        public abstract PluginTreeNode LoadSource();
        /// <summary>Fills the node with its children, calling back for each new node.</summary>
        public abstract void LoadContent(PluginTreeNode _rootNode, OnCreatePluginNode _onCreatePluginNode = null, bool _folder = false);
        /// <summary>The project's folder tree, for choosing a section.</summary>
        public abstract PluginTreeNode LoadProject();
        public abstract void LoadSections(PluginTreeNode _rootNode, OnCreatePluginNode _onCreatePluginNode = null);
        public abstract TreeNode getSectionTreeBottom(PluginFileTreeNode _fileNode, object _doc);
        /// <summary>Publishes the document; _onExported is called when done.</summary>
        public abstract void ExportDocument(PluginDocumentTreeNode _documentNode, OnExported _onExported = null, string changeReason = "");
        public abstract void FindDocument(object _pluginDocument, string _code, OnFoundDocument _onFoundDocument);
        /// <summary>Saved recognition results of a file (XML), "" when none.</summary>
        public abstract string GetRecognizedSettings(object _file);
        public abstract void SaveRecognizedSettings(object _file, string _settings);

        public virtual void LoadXPS(PluginDocumentTreeNode _documentNode, long _dbId, int _flags) { }
        public virtual void UpdateSettingsXPS(TreeNode _treeNode) { }
        public virtual void SaveDocumentChanges(List<DocumentParam> _documentParams) { }
        public virtual string GetPath(TaskPrintDocument _taskPrintDocument) { return string.Empty; }
        public virtual byte GetState(PluginFileTreeNode _fileNode) { return _fileNode == null ? (byte)0 : (byte)_fileNode.State; }
        public virtual GetNextFileRecognizeParam CreateRecognizeParam(PluginFileTreeNode _fileNode) { return null; }
        public virtual void LoadFile(PluginFileTreeNode _fileNode, OnCreateXPSNode _onCreateXPSNode) { }
        public virtual void CreateTaskPrint(DateTime _dtStart) { }
        public virtual void CreateTaskRecognize(DateTime _dtStart) { }
    }
}
