using RecognizeCtrls;
using RecognizeLib;

namespace RecognizeInterface
{
    /// <summary>Узел Layout: the sheet of a drawing that holds the recognised documents.</summary>
    public class LayoutTreeNode : CommonDocumentTreeNode
    {
        public string LayoutKey { get; private set; }

        public LayoutTreeNode(long _layoutId, string _layoutKey)
            : base(_layoutKey)
        {
            LayoutKey = _layoutKey;
            SetupParams(_layoutId, null);
        }

        /// <summary>
        /// With _isSet the layout takes the area; otherwise its area grows to cover both.
        /// </summary>
        public void AddDocumentArea(long _layoutId, AreaInfo _area, bool _isSet)
        {
            if (_area == null)
                return;
            if (_isSet || Area == null)
            {
                SetupParams(_layoutId, new AreaInfo(_area));
                return;
            }
            Area.boundLowerX = System.Math.Min(Area.boundLowerX, _area.boundLowerX);
            Area.boundLowerY = System.Math.Min(Area.boundLowerY, _area.boundLowerY);
            Area.boundUpperX = System.Math.Max(Area.boundUpperX, _area.boundUpperX);
            Area.boundUpperY = System.Math.Max(Area.boundUpperY, _area.boundUpperY);
        }
    }
}
