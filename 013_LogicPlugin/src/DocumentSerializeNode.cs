/*
 * Converts a document tree node to and from an XML-serializable form that uses short element
 * names. Constructing from a tree node copies its text, stamp settings, radio-button flag, state
 * and area. If the node is a Plugin2DocumentTreeNode, its plugin document is captured as well.
 * Build reverses this: it creates a new node, attaches it under the given parent and restores the
 * plugin document when one was stored.
 */
using System;
using RecognizeLib;
using System.Windows.Forms;
using System.Xml.Serialization;
using RecognizeInterface;

namespace LogicPlugin
{
    [Serializable()]
    [XmlType("DSN")]
    public class DocumentSerializeNode : MainDocumentSerializeNode
    {
        [XmlElement(ElementName = "stId")]
        public int stampId;
        [XmlElement(ElementName = "stSc")]
        public double stampScale;
        [XmlElement(ElementName = "stOX")]
        public double stampOffsetX = 0;
        [XmlElement(ElementName = "stOY")]
        public double stampOffsetY = 0;
        [XmlElement(ElementName = "rb")]
        public bool isRadioButton;
        [XmlElement(ElementName = "area")]
        public CommonRectInfo Area;
        
        public PluginDocumentSerialize pds;
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object before filling
        /// its fields.
        /// </summary>
        public DocumentSerializeNode() { }
        public DocumentSerializeNode(DocumentTreeNode _documentTreeNode)
        {
            this.documentTreeNode = _documentTreeNode;
            Serialize();
        }

        protected void Serialize()
        {
            text = documentTreeNode.Text;
            stampId = documentTreeNode.StampId;
            stampScale = documentTreeNode.StampScale;
            stampOffsetX = documentTreeNode.StampOffsetX;
            stampOffsetY = documentTreeNode.StampOffsetY;
            this.isRadioButton = documentTreeNode.isRadioButton;
            // The state enum is narrowed to a byte for storage; Build casts it back to StateDTN.
            state = (byte)documentTreeNode.state;
            Area = new CommonRectInfo();
            Area.SetupParams(documentTreeNode.Area);

                Plugin2DocumentTreeNode p = documentTreeNode as Plugin2DocumentTreeNode;
                if (p != null)
                {
                    // For any other node type, pds stays null, and Build skips restoring a plugin
                    // document.
                    pds = new PluginDocumentSerialize(p.pluginDocument);
                }
        }

        public override void Build(TreeNode _parent, long _layoutId)
        {
            Plugin2DocumentTreeNode n;
            // Build always creates a Plugin2DocumentTreeNode, whatever node type was originally
            // serialized.
            n = new Plugin2DocumentTreeNode(text, _layoutId, new AreaInfo(Area), stampId, stampScale, stampOffsetX, stampOffsetY, isRadioButton);
            documentTreeNode = n;
            documentTreeNode.isRadioButton = this.isRadioButton;
            documentTreeNode.state = (StateDTN)state;
            _parent.Nodes.Add(documentTreeNode);
            // Image index 1 is used for both the normal and the selected icon.
            documentTreeNode.ImageIndex = 1;
            documentTreeNode.SelectedImageIndex = documentTreeNode.ImageIndex;

                if (pds != null)
                {
                    pds.Build(n.pluginDocument);
                }

        }
    }
}
