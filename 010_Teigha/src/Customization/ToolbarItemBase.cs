/*
 * A base class for toolbar items whose Parent casts the inherited parent element to Toolbar. Its
 * getUIImpl returns null here, and ToolbarButton overrides it to return its native item pointer.
 */
using System.Xml.Serialization;

namespace Teigha.Customization
{
    public class ToolbarItemBase : CustomizationElement
    {
        internal virtual unsafe Teigha.Customization.CFxUIToolbarItem* getUIImpl() { return null; }
        internal ToolbarItemBase(ElementBase parent) : base(parent) { }

        public Toolbar Parent
        {
            get
            {
                return (Toolbar)m_Parent;
            }
            set
            {
                m_Parent = value;
            }
        }
    }
}
