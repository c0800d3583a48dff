namespace Teigha.Customization
{
    /// <summary>
    /// Represents a RibbonDialogBoxLauncher
    /// </summary>
    public class RibbonDialogBoxLauncher : RibbonCommandHolder
    {
        /// <summary>
        /// A dialog box launcher takes its panel source as its parent.
        /// </summary>
        public RibbonDialogBoxLauncher(RibbonPanelSource ribbonPanelSource) : base(ribbonPanelSource)
        {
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

        private void CopyProperties(RibbonItem source)
        {
        }

        public override void CopyFrom(RibbonItem source)
        {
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
        /// Fill element properties into property bag
        /// </summary>
        /// <param name="bag">Bag of properties of the element</param>
        public override void FillPropertyBag(IPropertyBag bag)
        {
        }
    }
}
