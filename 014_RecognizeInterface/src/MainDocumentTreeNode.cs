/*
 * Stands for the chosen variant among radio-button DocumentTreeNodes. It keeps a reference to that
 * node and copies its layout, area and stamp settings. Change detection tracks only its own state
 * and the chosen node's position.
 */
using System;
using RecognizeLib;
using RecognizeCtrls;

namespace RecognizeInterface
{
    public class MainDocumentTreeNode : DocumentTreeNode
    {
        private DocumentTreeNode m_RBDocumentNode = null;
        public DocumentTreeNode RBDocumentNode
        {
            get => m_RBDocumentNode;
        }

        public MainDocumentTreeNode() : base("", 0, new AreaInfo(0,0,0,0), 1, 1.0, 0.0, 0.0)
        {
        }

        public MainDocumentTreeNode(DocumentTreeNode DTN_in) : base(DTN_in.Text, DTN_in.LayoutId, DTN_in.Area, DTN_in.StampId, DTN_in.StampScale, DTN_in.StampOffsetX, DTN_in.StampOffsetY, false)
        {
            m_RBDocumentNode = DTN_in;
        }
        public void ChangeMainNode(DocumentTreeNode DTN_in)
        {
            m_RBDocumentNode = DTN_in;
            SetupParams(DTN_in.LayoutId, DTN_in.Area);
            // The four-value overload leaves the radio flag at its default of false, and the check
            // state is not copied from the chosen node.
            SetupParams(DTN_in.StampId, DTN_in.StampScale, DTN_in.StampOffsetX, DTN_in.StampOffsetY);
            isRecognized = DTN_in.isRecognized;
        }

        public int GetIndex()
        {
            if (m_RBDocumentNode != null)
                return m_RBDocumentNode.Index;

            // With no chosen node the index counts as 0, the same as the first variant.
            return 0;
        }

        //Методы, выполняющиеся после загрузки документа
        int i_index;
        public override void InitValues()
        {
            base.InitValues();
            i_index = GetIndex();
        }

        //Методы, выполняющиеся при закрытии документа
        public override void CmpValues()
        {
            // Replaces isChanged without calling the base comparison, so edits to stamp scale or
            // offsets alone are not reported here.
            isChanged = (i_m_state != m_state) ||
                (i_index != GetIndex());
        }
    }
}
