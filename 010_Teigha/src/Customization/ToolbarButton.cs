using System.Xml.Serialization;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Teigha.Customization
{
    /// <summary>
    /// Represents a button in the toolbar.
    /// </summary>
    [XmlType("ToolbarButton")]
    public class ToolbarButton : ToolbarItemBase, IReference
    {
        /// <summary>
        /// The native toolbar item, set only by the internal constructor.
        /// </summary>
        internal unsafe Teigha.Customization.CFxUIToolbarItem* m_pImpl;
        internal unsafe Teigha.Customization.CFxUIToolbarItem* getImpl()
        {
            return m_pImpl;
        }

        internal unsafe override Teigha.Customization.CFxUIToolbarItem* getUIImpl()
        {
            // The same pointer as getImpl, so both views always agree.
            return m_pImpl;
        }

        // use UI input-handler object when created in an FxUI scenario.
        internal unsafe ToolbarButton(Teigha.Customization.CFxUIToolbarItem* pButton, Toolbar parent) : base(parent) 
        {
            m_pImpl = pButton;
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        /// Indicates whether this toolbar button is simply a separator
        /// </summary>
        public bool IsSeparator 
        { 
            get 
            {
                // Always false, so no button ever reports itself as a separator.
                return false;
            }
        }
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Indicates whether this toolbar button is actually a row break (which means
        /// the next button is going to go on the next row).
        /// </summary>
        public bool IsRowBreak
        { 
            get 
            {
                // Always false; assignments are dropped.
                return false;
            }
            set 
            {
            }
        } 

        //-----------------------------------------------------------------------------
        /// <summary>
        /// used to set the value of a loader
        /// </summary>
        public string Loader 
        { 
            get 
            { 
                // Always null; a loader that is set is not kept.
                return null;
            }
            set 
            { 
            }
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        /// This indicates whether this item (this button) draws (or does not draw)
        /// a separator line after itself (to the right of itself).
        /// </summary>
        public bool DrawSeparator 
        { 
            get 
            {
                // Always false; assignments are dropped.
                return false;
            }
            set 
            {
            }
        }

        //-----------------------------------------------------------------------------
        /// <summary>
        ///  Gets the menu macro reference. 
        /// </summary>
        virtual public MenuMacro get_MenuMacroReference()
        {
            // Always null, so callers must handle a button with no macro.
            return null;
        }


        //-----------------------------------------------------------------------------
        public override void Replace(CustomizationElement item)
        {
        }

        //-----------------------------------------------------------------------------
        public override void FillPropertyBag(IPropertyBag bag)
        {
        }

        // Helper function called by the various load-time customization objects to 
        // fill in a property bag of name/value elements describing the state of an 
        // object.
        protected void addProperties(IPropertyBag bag, bool includeImages, bool includeName)
        {
        }

    }
}
