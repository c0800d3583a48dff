namespace Teigha.Customization
{
    public partial class RibbonButton : RibbonItem
    {
        internal unsafe CFxUIRibbonButton* m_pImpl;

        internal unsafe CFxUIRibbonButton* getImpl()
        {
            return m_pImpl;
        }

        internal override unsafe CFxUIRibbonItem* getUIImpl()
        {
            return (CFxUIRibbonItem*)m_pImpl;
        }

        internal unsafe RibbonButton(CFxUIRibbonButton* pButton, CustomizationElement parent) : base(parent)
        {
            m_pImpl = pButton;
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

        private void CopyProperties(RibbonItem source)
        {
        }

        /// <summary>
        /// Copies ButtonStyle only when the source is exactly a RibbonButton. Subclasses and other
        /// types are ignored.
        /// </summary>
        public override void CopyFrom(RibbonItem source)
        {
            if (source.GetType() == typeof(RibbonButton))
            {
                RibbonButton ribbonButton = (RibbonButton)(object)source;
                ButtonStyle = ribbonButton.ButtonStyle;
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

        public override void FillPropertyBag(IPropertyBag bag)
        {
        }
    }
}
