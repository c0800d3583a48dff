using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Teigha.Customization
{
    [XmlType]
    public class PopMenuItem : PopMenuItemBase, IReference
    {
        /// <summary>
        /// Native item pointer. Only the internal constructor sets it, so items made through the
        /// public constructors keep a null pointer.
        /// </summary>
        internal unsafe CFxUIMenuItem* m_pImpl;

        public PopMenuItem(PopMenuItem source, PopMenu parent, int index) : base(parent)
        {
        }

        public PopMenuItem(MenuMacro menuMacro, string name, PopMenuItemBase insertBefore, PopMenu parent, int index) : base(parent)
        {
        }

        public PopMenuItem(MenuMacro menuMacro, string name, PopMenu parent, int index) : base(parent)
        {
        }

        internal unsafe PopMenuItem(CFxUIMenuItem* menuitem, PopMenu parent) : base(parent)
        {
            // Stores the caller's native pointer as is. The native object is not copied.
            m_pImpl = menuitem;
        }

        internal unsafe CFxUIMenuItem* getImpl()
        {
            return m_pImpl;
        }

        /// <summary>
        /// Returns the same pointer as getImpl.
        /// </summary>
        internal override unsafe CFxUIMenuItem* getUIImpl()
        {
            return m_pImpl;
        }

        /// <summary>
        /// Determines whether this menu item is a seperator.
        /// </summary>
        public bool IsSeparator
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether this menu item has a diesel string.
        /// </summary>
        public bool HasDiesel
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The name of the dll exporting the function which this menu item calls.
        /// </summary>
        public string Loader
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// An XML serializable reference to a MenuMacro defined in a Menu section of a CUI file.
        /// A menu item can specify its macro as a MenuMacroReference or as a reference to an external
        /// menu macro using the CommandCommandID property.
        /// </summary>
        public virtual MenuMacro MenuMacroReference
        {
            get
            {
                return null;
            }
        }

        public string DisplayName
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Replace element with a new one.
        /// </summary>
        /// <param name="item">Source item to replace</param>
        public override void Replace(CustomizationElement item)
        {
        }

        /// <summary>
        /// This method is called after the custom element was created.
        /// Future modifications will be placed through modified action.
        /// </summary>
        /// <param name="pm">Parent ElementBase</param>
        protected override void PostProcess(ElementBase pm)
        {
        }

        protected override string GetUIDPrefix()
        {
            return null;
        }

        /// <summary>
        /// Fill element properties into property bag
        /// </summary>
        /// <param name="bag">Bag of properties of the element</param>
        public override void FillPropertyBag(IPropertyBag bag)
        {
        }

        protected void addProperties(IPropertyBag bag, [MarshalAs(UnmanagedType.U1)] bool includeImages, [MarshalAs(UnmanagedType.U1)] bool includeName)
        {
        }
    }
}
