/*
 * Stores a main-document node together with its grouped child documents and the position of the
 * child chosen as main. The constructor records the node's text, state and GetIndex result, then
 * wraps each DocumentTreeNode child. Build recreates a MainDocumentTreeNode under a given parent
 * and rebuilds the children in order. It marks the child at the saved index as Main and every
 * other child as None.
 */
using RecognizeInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace LogicPlugin
{
    [XmlType("MDSN")]
    [Serializable]
    public class MainDocumentSerializeNode
    {
        public string text;
        public byte state;

        public List<DocumentSerializeNode> documents;
        /// <summary>
        /// Position of the main child within documents; -1 means no main child was recorded.
        /// </summary>
        public int index = -1;

        [XmlIgnore]
        public DocumentTreeNode documentTreeNode = null;

        public MainDocumentSerializeNode()
        { }

        public MainDocumentSerializeNode(MainDocumentTreeNode _mainDocumentTreeNode)
        {
            index = -1;
            if (_mainDocumentTreeNode != null)
            {
                // The documents list is created only when a node is given, so an instance
                // constructed with null keeps documents null.
                documents = new List<DocumentSerializeNode>();
                documentTreeNode = _mainDocumentTreeNode;
                index = _mainDocumentTreeNode.GetIndex();
                text = _mainDocumentTreeNode.Text;
                state = (byte)_mainDocumentTreeNode.state;

                foreach (TreeNode tNode in _mainDocumentTreeNode.Nodes)
                {
                    Add(tNode as DocumentTreeNode);
                }
            }
        }

        public void Add(DocumentTreeNode _documentTreeNode)
        {
            if (_documentTreeNode != null && !documents.Any(doc => object.ReferenceEquals(doc.documentTreeNode, _documentTreeNode)))
            {
                documents.Add(new DocumentSerializeNode(_documentTreeNode));
            }
        }

        public virtual void Build(TreeNode _parent, long _layoutId)
        {
            MainDocumentTreeNode result = new MainDocumentTreeNode();
            documentTreeNode = result;
            _parent.Nodes.Add(documentTreeNode);

            // Children are rebuilt in saved order, so position i in documents matches position i
            // in result.Nodes, and the index lookup below depends on that. For example, with index
            // 1 and three children, the second child gets Main and the other two get None.
            for (int i = 0; i < documents.Count; i++)
            {
                documents[i].Build(documentTreeNode, _layoutId);
                if (i == index)
                {
                    documents[i].documentTreeNode.state = StateDTN.Main;
                }
                else
                {
                    documents[i].documentTreeNode.state = StateDTN.None;
                }
            }

            // Text and the saved state are applied only after the children exist, and
            // ChangeMainNode receives the child at the stored index.
            result.Text = text;
            result.ChangeMainNode(result.Nodes[index] as DocumentTreeNode);
            result.state = (StateDTN)state;
        }
    }
}
