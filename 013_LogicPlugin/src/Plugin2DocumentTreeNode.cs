/*
 * A document tree node that carries its own new PluginDocument, whose Page starts as NO_PAGE (-1)
 * rather than the default constructor's 0.
 */
using RecognizeInterface;

namespace LogicPlugin
{
    public class Plugin2DocumentTreeNode : DocumentTreeNode
    {
        public PluginDocument pluginDocument { get; protected set; }

        public Plugin2DocumentTreeNode(
            string text,
            long _layout,
            RecognizeLib.AreaInfo _area, 
            int _stampId,
            double _stampScale, 
            double _stampOffsetX, 
            double _stampOffsetY, 
            bool _isRadioButton = false)
            :
            base(text, _layout, _area, _stampId, _stampScale, _stampOffsetX, _stampOffsetY, _isRadioButton)
        {
            // pluginDocument has a protected setter, so only this class or a subclass can replace
            // the document created here.
            pluginDocument = new PluginDocument() { Page = PluginDocument.Attributes.NO_PAGE };
        }
    }
}
