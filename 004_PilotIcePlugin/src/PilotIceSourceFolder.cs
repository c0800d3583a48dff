using System;
using CommonPlugin;

namespace PilotIcePlugin
{
    /// <summary>
    /// Folder node bound to a host object by its guid; LoadContent may point it at another folder.
    /// </summary>
    public class PilotIceSourceFolder : PluginFolderTreeNode
    {
        public Guid guid { get; set; }

        public PilotIceSourceFolder(Guid _guid)
        {
            guid = _guid;
        }
    }

    /// <summary>
    /// Node of a host document in the project tree. It is a folder node, so the section form can take
    /// it as the placement of a document that is to be replaced.
    /// </summary>
    public class PilotIceDocumentNode : PilotIceSourceFolder
    {
        public PilotIceDocumentNode(Guid _guid) : base(_guid)
        {
        }
    }
}
