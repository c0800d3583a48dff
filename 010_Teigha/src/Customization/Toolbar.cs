#region Using directives

using System.Collections.Specialized;
using System.Linq;

using System.Xml.Serialization;


#endregion

namespace Teigha.Customization
{
    /// <summary>
    /// Represents a Toolbar object.
    /// </summary>
    [XmlType("Toolbar")]
    public class Toolbar : CustomizationElement, ICustomizationContainer
    {
        #region Constructors
        /// <summary>
        /// Does not copy from toolbarIn and leaves m_pImpl and m_Coll unset, so ToolbarItems is
        /// null on a toolbar built this way.
        /// </summary>
        public Toolbar(Toolbar toolbarIn, MenuGroup parent, int index) : base(parent)
        {
        }

        /// <summary>
        /// Ignores every argument except parent, and leaves the item collection null.
        /// </summary>
        public Toolbar(string name, string description, string UID, 
                       StringCollection aliasList, bool bToolbarOn, 
                       ToolbarOrient orient, int xval, int yval, int rows,
                       MenuGroup parent) : base (parent)
        {
        }
        #endregion
        //-----------------------------------------------------------------------------

        // CFxUIToolbarItem implementation object that is initialized 
        // during customization load and provides transparent marshalling 
        // support for the actual implementation.
        internal unsafe Teigha.Customization.CFxUIToolbarItem* m_pImpl;

        // CFxUIToolbar item grouping objects used to maintain item ordering
        // within CFxUIToobar scope. 
        internal ToolbarItemCollection  m_Coll;
  

        // Return the FxRibbonUI implementation object
        internal unsafe Teigha.Customization.CFxUIToolbarItem* getImpl() {
            // Null unless the toolbar was built by the internal native constructor.
            return m_pImpl; 
        }

        internal unsafe Toolbar(CFxUIToolbarItem* ptoolbar, MenuGroup parent) : base(parent)
        {
            // Stored before the collection is created, so the collection's owner already has its
            // native pointer.
            m_pImpl = ptoolbar;

            // Only this constructor creates the item collection; toolbars from the public
            // constructors have none.
            m_Coll = new ToolbarItemCollection(this);
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        /// Returns the collection of aliases that this object is referenced with
        /// </summary>
        public AliasCollection Aliases { get { return null; } }
        

        //-----------------------------------------------------------------------------
        /// <summary>
        /// Description for this Control bar
        /// </summary>
        public string Description
        {
            get 
            {
                return null;
            }
            set 
            {
            }
        }

        //-----------------------------------------------------------------------------

        /// <summary>
        /// A collection of toolbar items that make up this toolbar
        /// </summary>
        public ToolbarItemCollection ToolbarItems 
        { 
            get 
            {
                return m_Coll;
            }
        }


        //-----------------------------------------------------------------------------

        virtual public CustomizationCollection get_ContainerCollection()
        {
            // Always null, unlike ToolbarItems, which returns the real collection.
            return null;
        }

        /// <summary>
        /// Specifies how the toolbar grows.  If it grows horizontally -- then
        /// from left to right;  if it grows vertically -- then from top 
        /// downwards.
        /// </summary>
        public ToolbarOrient ToolbarOrient
        {
            get
            {
                // Always the default enum value; assignments are dropped.
                return default(ToolbarOrient);
            }
            set
            {
            }
        }
        
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Gets the parent MenuGroup for this toolbar.
        /// </summary>
        public MenuGroup Parent
        {
            get
            {
                // The cast throws if m_Parent holds an element that is not a MenuGroup.
                return (MenuGroup)m_Parent;
            }
            set
            {
                m_Parent = value;
            }
        }
     
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Set the isModified flag of the toolbar object to true
        /// </summary>
        public override void SetIsModified()
        {
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        /// Replace the old ToolbarButton with the input ToolbarItem
        /// </summary>
        /// <param name="element">The new toolbarItem to replace the old element </param>
        public override void Replace(CustomizationElement element)
        {
        }   

        //-----------------------------------------------------------------------------
        public override void FillPropertyBag(IPropertyBag bag)
        {
        }

    }
}
