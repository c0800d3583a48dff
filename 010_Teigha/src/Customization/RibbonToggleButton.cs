using System.Xml.Serialization;

namespace Teigha.Customization
{
    /// <summary>
    /// Represents a toggle button, used as menu item or ribbon panel button item
    /// </summary>
    public class RibbonToggleButton : RibbonItem
    {
        /// <summary>
        /// Constructor of RibbonToggleButton class
        /// </summary>
        /// <param name="parent">Parent of this button, used as ribbon panel button item</param>
        public RibbonToggleButton(CustomizationElement parent) : base(parent)
        {
        }

        /// <summary>
        /// Not used
        /// </summary>
        public RibbonButtonStyle ButtonStyle
        {
            get
            {
                return RibbonButtonStyle.LargeWithHorizontalText;
            }
            set {
            }
        }

        /// <summary>
        /// Not used
        /// </summary>
        public string KeyTip { 
            get {
                return null;
            }
            set {
            }
        }

        /// <summary>
        /// Copy the properties from the source button item.
        /// </summary>
        /// <param name="source">The source button item</param>
        private void CopyProperties(RibbonItem source)
        {
        }

        /// <summary>
        /// Copy the source button item.
        /// </summary>
        /// <param name="source">The source button item</param>
        public override void CopyFrom(RibbonItem source)
        {


        }
        /// <summary>
        ///  Replace the old button item with the input button item
        /// </summary>
        /// <param name="element">The new button item to replace the old element </param>
        public override void Replace(CustomizationElement element)
        {
        }


        /// <summary>
        ///  Fill the propery bag with the propery represents the ribbon RibbonButtonStyle
        /// </summary>
        /// <param name="bag">The property bag to fill</param>
        public override void FillPropertyBag(IPropertyBag bag)
        {
        }
    }
}
