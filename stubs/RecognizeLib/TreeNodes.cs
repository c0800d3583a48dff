// Stand-in for the outside recognition library RecognizeLib: the base tree nodes of the recognition
// tree (change tracking between loading and closing, layout and area of a document, check box).
using System.Windows.Forms;
using RecognizeLib;

namespace RecognizeLib
{
    public class RecognizeTreeNode : TreeNode
    {
        public bool isChanged;
        public bool areNodesChanged;
        public bool isRecognized;
        public long dbId;

        public RecognizeTreeNode(string _text) : base(_text) { }

        //Методы, выполняющиеся после загрузки документа
        public virtual void InitValues() { isChanged = false; }

        //Методы, выполняющиеся при закрытии документа
        public virtual void CmpValues() { }
    }

    public class CommonDocumentTreeNode : RecognizeTreeNode
    {
        long layoutId;
        AreaInfo area;

        public virtual long LayoutId { get { return layoutId; } }
        public virtual AreaInfo Area { get { return area; } }

        public CommonDocumentTreeNode(string _text) : base(_text) { }

        public void SetupParams(long _layoutId, AreaInfo _area)
        {
            layoutId = _layoutId;
            area = _area;
        }

        long i_layoutId;
        AreaInfo i_area;

        public override void InitValues()
        {
            base.InitValues();
            i_layoutId = LayoutId;
            i_area = Area == null ? null : new AreaInfo(Area);
        }

        public override void CmpValues()
        {
            isChanged = i_layoutId != LayoutId || !RecognizeUtils.EqualsAreas(i_area, Area);
        }

        /// <summary>Records the values of this node and of every document node under it.</summary>
        public void InitNodes()
        {
            InitValues();
            foreach (TreeNode n in Nodes)
                if (n is CommonDocumentTreeNode) ((CommonDocumentTreeNode)n).InitNodes();
        }

        /// <summary>Compares this node and the nodes under it; true when any of them changed.</summary>
        public bool CmpNodes()
        {
            CmpValues();
            areNodesChanged = false;
            foreach (TreeNode n in Nodes)
                if (n is CommonDocumentTreeNode && ((CommonDocumentTreeNode)n).CmpNodes()) areNodesChanged = true;
            return isChanged || areNodesChanged;
        }
    }

    /// <summary>A document node drawn with a check box.</summary>
    public class CheckedTreeNode : CommonDocumentTreeNode
    {
        public CheckedTreeNode(string _text, long _layoutId, AreaInfo _area) : base(_text)
        {
            SetupParams(_layoutId, _area);
        }
    }
}
