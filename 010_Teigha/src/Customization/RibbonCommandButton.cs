using System.Collections.ObjectModel;

namespace Teigha.Customization
{
    public partial class RibbonCommandButton : RibbonItem, IImageContainer, IReference
    {
        internal unsafe CFxUIRibbonCommandButton* m_pImpl;

        internal unsafe CFxUIRibbonCommandButton* getImpl()
        {
            return m_pImpl;
        }

        internal override unsafe CFxUIRibbonItem* getUIImpl()
        {
            return (CFxUIRibbonItem*)m_pImpl;
        }

        internal unsafe RibbonCommandButton(CFxUIRibbonCommandButton* pCmdButton, CustomizationElement parent) : base(parent)
        {
            m_pImpl = pCmdButton;
        }

        /// <summary>
        /// Returns the referenced menu macro. If the ribbon command button 
        /// references a non-existing menu maro id, the search is done 
        /// in the ribbon tree. If no menu macro is found either in context 
        /// menu or in the ribbon tree null is returned.
        /// </summary>
        public virtual MenuMacro MenuMacroReference
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Determines keytip mode in which the button is shown when the Alt+F key is pressed.
        /// Limited to 3 characters
        /// </summary>
        public string KeyTip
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
        /// The name of the group this button panel button belongs to. Can be blank.
        /// </summary>
        public string GroupName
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
        /// The display name of the button.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// If set, this overrides the Tooltip Title.
        /// </summary>
        public string TooltipTitle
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
        /// Fire notification after loaded images changed
        /// </summary>
        /// <param name="oldImage">Previous image</param>
        /// <param name="newImage">New image</param>
        protected void FireImageUpdated(string oldImage, string newImage, Macro macro)
        {
        }

        private void FireImageUpdated(string oldImage, string newImage)
        {
        }

        /// <summary>
        /// Fill element properties into property bag
        /// </summary>
        /// <param name="bag">Bag of properties of the element</param>
        public override void FillPropertyBag(IPropertyBag bag)
        {
        }

        private void CopyProperties(RibbonItem source)
        {
        }

        /// <summary>
        /// Copy macro id and display name from macro to RibbonCommandButton.
        /// </summary>
        /// <param name="macro">The macro to take properties from.</param>
        public void CopyFrom(Macro macro)
        {
        }

        public override void CopyFrom(RibbonItem source)
        {
            // Copies ButtonStyle and MacroID only when the source is exactly a
            // RibbonCommandButton. Other types leave this button unchanged.
            if (source.GetType() == typeof(RibbonCommandButton))
            {
                RibbonCommandButton ribbonCommandButton = (RibbonCommandButton)(object)source;
                ButtonStyle = ribbonCommandButton.ButtonStyle;
                MacroID = ribbonCommandButton.MacroID;
            }
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="element">
        /// </param>
        public override void Replace(CustomizationElement element)
        {
        }

        /// <summary>
        /// Retrieves the MenuMacro object
        /// If the element is a MenuMacroReference then the referenced macro is returned. 
        /// If the element is a MacroID the UI is searched to find the referenced macro
        /// </summary>
        /// <returns>
        /// A MenuMacro value or null.
        /// </returns>
        public override MenuMacro GetMenuMacro()
        {
            return null;
        }

        protected override void GetMenuMacros(Collection<MenuMacro> menuMacros)
        {
        }

        /// <summary>
        /// This method is called after the custom element was created.
        /// Future modifications will be placed through modified action.
        /// </summary>
        /// <param name="parent">Parent collection </param>
        protected override void PostProcess(ElementBase parent)
        {
        }
    }
}
