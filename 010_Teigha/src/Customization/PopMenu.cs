using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Teigha.Customization
{
    [DefaultMember("Item")]
    [XmlType]
    public class PopMenu : CustomizationElement, ICustomizationContainer
    {
        internal unsafe CFxUIMenuItem* m_pImpl;

        internal PopMenuItemCollection m_coll;

        internal unsafe CFxUIMenuItem* getImpl()
        {
            return m_pImpl;
        }

        /// <summary>
        /// The item collection is created with this menu as owner, so item change notifications
        /// come back to this menu.
        /// </summary>
        internal unsafe PopMenu(CFxUIMenuItem* pmenuitem, MenuGroup parent) : base(parent)
        {
            m_pImpl = pmenuitem;
            m_coll = new PopMenuItemCollection(this);
        }

        public PopMenuItemCollection PopMenuItems
        {
            get
            {
                return m_coll;
            }
        }

        /// <summary>
        /// Determines whether this submenu has a Diesel string.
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
        /// Determines whether this menu is defined as a top level menu in the
        /// CUI file and appears in the top level cascading Tools menu
        /// </summary>
        public bool TopLevelMenu
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Contains pop menu
        /// </summary>
        public MenuGroup Parent
        {
            get
            {
                return (MenuGroup)(object)m_Parent;
            }
            set
            {
                m_Parent = value;
            }
        }

        public string DisplayName
        {
            get
            {
                // Always returns a single space, never an empty string.
                return " ";
            }
        }

        /// <summary>
        /// If this submenu is rendered by referencing another submenu, this will be the alias to
        /// the submenu it references. This submenu will render the top level toolbar for the aliased
        /// submenu.
        /// </summary>
        public string PopAlias
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// If this submenu is rendered by referencing another submenu as a keyboard shortcut menu, this will
        /// be the alias to the submenu it references.
        /// </summary>
        public string ShortcutAlias
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// TRUE if this submenu is rendered by referencing another submenu as a keyboard shortcut menu,
        /// in which case this.ShortcutAlias returns an alias to that submenu.
        /// </summary>
        public bool IsShortcut
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Collection of the contained items
        /// </summary>
        public virtual CustomizationCollection ContainerCollection
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Set collection as modified state.
        /// </summary>
        public override void SetIsModified()
        {
        }

        /// <summary>
        /// Replace element with a new one.
        /// </summary>
        /// <param name="element">Source item to replace</param>
        public override void Replace(CustomizationElement element)
        {
        }

        /// <summary>
        /// This method is called after the custom element was created.
        /// Future modifications will be placed through modified action.
        /// </summary>
        /// <param name="menuGroup">Parent menu group</param>
        protected override void PostProcess(ElementBase menuGroup)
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

        public void GetPropertyBagForSubMenu(IPropertyBag bag)
        {
        }
    }
}
