/*
 * Holds one layout of a plugin file in XML form: its id, key and area, plus the document nodes
 * beneath it. Capture runs downward from the tree: the constructor copies the layout fields, then
 * wraps each child that is a DocumentTreeNode, choosing the main-document wrapper for
 * MainDocumentTreeNode children. Build runs the other way: it creates a fresh LayoutTreeNode,
 * attaches it to the file node and lets each document rebuild itself beneath it.
 */
using CommonPlugin;
using RecognizeInterface;
using RecognizeLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace LogicPlugin
{
    [XmlType("LSN")]
    [Serializable]
    public class LayoutSerializeNode
    {
        [XmlElement(ElementName = "id")]
        public long layoutId;
        [XmlElement(ElementName = "key")]
        public string layoutKey;
        [XmlElement(ElementName = "area")]
        public CommonRectInfo Area;

        /// <summary>
        /// Both item types are declared so the serializer can write and read a list that mixes
        /// main-document wrappers with plain document wrappers, as Add puts both kinds into this
        /// one list.
        /// </summary>
        [XmlArrayItem(Type = typeof(MainDocumentSerializeNode))]
        [XmlArrayItem(Type = typeof(DocumentSerializeNode))]
        public List<MainDocumentSerializeNode> documents = new List<MainDocumentSerializeNode>();
        [XmlIgnore]
        public LayoutTreeNode layoutTreeNode = null;

        public LayoutSerializeNode(LayoutTreeNode _layoutTreeNode)
        {
            layoutTreeNode = _layoutTreeNode;
            // The layout fields are copied before any children are added, so Area, id and key are
            // set even when the layout has no documents.
            Serialize();

            foreach (TreeNode tNode in _layoutTreeNode.Nodes)
            {
                // Children that are not DocumentTreeNode become null through the cast, and Add
                // ignores them.
                Add(tNode as DocumentTreeNode);
            }
        }

        public LayoutSerializeNode()
        { }

        public void Add(DocumentTreeNode _documentTreeNode)
        {
            if (_documentTreeNode != null && !documents.Any(doc => object.ReferenceEquals(doc.documentTreeNode, _documentTreeNode)))
            {
                if (_documentTreeNode is MainDocumentTreeNode)
                {
                    documents.Add(new MainDocumentSerializeNode(_documentTreeNode as MainDocumentTreeNode));
                }
                else
                {
                    documents.Add(new DocumentSerializeNode(_documentTreeNode));
                }
            }
        }

        protected void Serialize()
        {
            Area = new CommonRectInfo();
            Area.SetupParams(layoutTreeNode.Area);
            layoutId = layoutTreeNode.LayoutId;
            layoutKey = layoutTreeNode.LayoutKey;
        }

        public void Build(PluginFileTreeNode _pluginFileTreeNode)
        {
            layoutTreeNode = new LayoutTreeNode(layoutId, layoutKey);
            // The saved area is registered as the layout's document area before the node is
            // attached and before any document is rebuilt.
            layoutTreeNode.AddDocumentArea(layoutId, new AreaInfo(Area), true);
            _pluginFileTreeNode.Nodes.Add(layoutTreeNode);
            documents.ForEach(doc => doc.Build(layoutTreeNode, layoutTreeNode.LayoutId));
        }
    }
}
