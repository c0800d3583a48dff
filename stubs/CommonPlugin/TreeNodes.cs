// Stand-in for the outside library CommonPlugin: the nodes of the host's storage tree (folders,
// drawing files, published documents) as the plug-in shows them. Called members only.
using System.ComponentModel;
using System.Windows.Forms;
using DataBaseCom;

namespace CommonPlugin
{
    /// <summary>A node for an object of the host's storage (DBItem); Loaded once its children are read.</summary>
    public class PluginTreeNode : TreeNode
    {
        public bool Loaded;
        public object DBItem;
    }

    public class PluginFolderTreeNode : PluginTreeNode
    {
    }

    /// <summary>A drawing file: a folder whose children are its layouts and documents.</summary>
    public class PluginFileTreeNode : PluginFolderTreeNode
    {
        /// <summary>Offset of the file images in the tree's image list.</summary>
        public static int offsetImageIndex;

        public StateRecognize State = StateRecognize.NOT;
        public long dbId;

        /// <summary>The drawing's path on disk; the host's node knows it.</summary>
        public virtual string GetFileName()
        {
            return string.Empty;
        }
    }

    /// <summary>A document published (or to publish) from a drawing; DBItem is the document.</summary>
    public class PluginDocumentTreeNode : PluginTreeNode
    {
        /// <summary>Offset of the document images in the tree's image list.</summary>
        public static int offsetImageIndex;

        public StateRecognize State = StateRecognize.NOT;
        public long dbId;

        public string GetSection()
        {
            return GetValue("Section");
        }

        public string GetCode()
        {
            return GetValue("Code");
        }

        string GetValue(string _name)
        {
            if (DBItem == null) return string.Empty;
            PropertyDescriptor p = TypeDescriptor.GetProperties(DBItem.GetType())[_name];
            return p == null ? string.Empty : (p.GetValue(DBItem) as string ?? string.Empty);
        }
    }
}
