using System.Xml.Serialization;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Teigha.Customization
{
    /// <summary>
    /// Represents a double click command that is instantiated in the DoubleClickAction object
    /// through the event trigger for the object.
    /// </summary>
    [XmlType("DoubleClickCmd")]
    public class DoubleClickCmd : CustomizationReference
    {
        #region Constructors
        public DoubleClickCmd(DoubleClickAction parent, DoubleClickCmd sourceDoubleClickCmd)
            : base(parent)
        {
            // Takes the same macro reference as the source; the macro itself is not copied. A null
            // source throws.
            m_MenuMacroReference = sourceDoubleClickCmd.MenuMacroReference;
        }

        public DoubleClickCmd(DoubleClickAction parent, MenuMacro menuMacro) : base(parent)
        {
            m_MenuMacroReference = menuMacro;
        }

        public DoubleClickCmd(DoubleClickAction parent) : base(parent)
        {
            m_MenuMacroReference = null;
        }

        /// <summary>
        /// Built with no parent and no macro.
        /// </summary>
        public DoubleClickCmd() : base(null)
        {
            m_MenuMacroReference = null;
        }
        #endregion

        protected override void PostProcess(ElementBase mr)
        {
        }

        public override void FillPropertyBag(IPropertyBag bag)
        {
        }
    }

    ///// <summary>
    ///// Used to enclose an action that is invoked when the user double-clicks
    ///// in a specified tool palette group or other location.
    ///// </summary>
    [XmlType]
    public class DoubleClickAction : CustomizationElement
    {
        #region Fields
        /// <summary>
        /// Never assigned in this class, so DoubleClickCmd reads null unless set elsewhere.
        /// </summary>
        internal DoubleClickCmd m_DoubleClickCmd;

        // CFxUIDoubleClickAction implementation object that is initialized 
        // during customization load and provides transparent marshalling 
        // support for the actual implementation.
        internal unsafe Teigha.Customization.CFxUIDoubleClickAction* m_pImpl;

        // Return the FxRibbonUI implementation object
        internal unsafe Teigha.Customization.CFxUIDoubleClickAction* getImpl()
        {
            // Null unless it is assigned elsewhere; no constructor here sets it.
            return m_pImpl;
        }

        #endregion

        #region Constructors
        /// <summary>
        /// The index is ignored.
        /// </summary>
        public DoubleClickAction(MenuGroup parent, int index) : base(parent)
        {
        }
        #endregion


        /// <summary>
        ///  Gets and sets the description of this double click action.
        /// </summary>
        public string Description
        {
            get
            {
                // Always an empty string, not null; values that are set are dropped.
                return string.Empty;
            }
            set
            {
            }
        }


        /// <summary>
        /// Represents the reference to menu macro.
        /// </summary>
        public DoubleClickCmd DoubleClickCmd
        {
            get
            {
                return m_DoubleClickCmd;
            }
        }

        /// <summary>
        ///  Gets and sets the parent of this double click action.
        /// </summary>
        public MenuGroup Parent
        {
            get
            {
                // Throws if the parent is not a MenuGroup.
                return (MenuGroup)m_Parent;
            }
            set
            {
                m_Parent = value;
            }
        }

        ///// <summary>
        ///// Mark this object as needing to be saved.
        ///// </summary>
        public override void SetIsModified()
        {
            base.SetIsModified();
        }

        protected override string GetUIDPrefix()
        {
            // An empty prefix, so UIDs issued for this type have no prefix.
            return "";
        }

        protected override void PostProcess(ElementBase mr)
        {
        }

        public override void FillPropertyBag(IPropertyBag bag)
        {
        }
    }
}
