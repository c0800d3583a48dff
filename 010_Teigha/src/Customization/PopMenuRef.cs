using System.Xml.Serialization;

namespace Teigha.Customization
{
    /// <summary>
    /// Custom Element of CUI SubMenu element
    /// </summary>
    /// <remarks>
    /// Because SubMenu element depens on created parent element
    /// this element is initialize as a ordinary element ElementBase.
    /// </remarks>
    [XmlRoot(IsNullable=false)]
    [XmlType]
    public class PopMenuRef : PopMenuItemBase
    {
        /// <summary>
        /// The child menu referenced by this submenu entry.
        /// </summary>
        internal PopMenu m_ChildMenu;

        internal unsafe CFxUIMenuItem* m_pImpl;

        internal unsafe PopMenuRef(CFxUIMenuItem* popmenuref, PopMenu parent) : base(parent)
        {
            // Stores the caller's native pointer as is. getUIImpl returns this same pointer.
            m_pImpl = popmenuref;
        }

        internal override unsafe CFxUIMenuItem* getUIImpl()
        {
            return m_pImpl;
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="item">
        /// </param>
        public override void Replace(CustomizationElement item)
        {
        }

        /// <summary>
        /// Fill element properties into property bag
        /// </summary>
        /// <param name="bag">Bag of properties of the element</param>
        public override void FillPropertyBag(IPropertyBag bag)
        {
        }
    }
}
