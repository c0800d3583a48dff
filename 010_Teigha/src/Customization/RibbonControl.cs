namespace Teigha.Customization
{
    /// <summary>
    /// Ribbon for spinners, edit boxes, sliders, and combo boxes.
    /// </summary>
    public class RibbonControl : RibbonControlBase, IImageContainer
    {
        /// <summary>
        /// The parent argument is passed on to the base constructor.
        /// </summary>
        public RibbonControl(CustomizationElement parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Gets or sets the minimum width desired for the spinner or edit field.
        /// </summary>
        public double MinWidth
        {
            get
            {
                return 0d;
            }
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the maximum width desired for the spinner or edit field.
        /// </summary>
        public double MaxWidth
        {
            get
            {
                return 0d;
            }
            set
            {
            }
        }

        /// <summary>
        /// The large image for this button that AcadImplEx will load and display when the button
        /// is rendered in a ribbon panel. This image will be loaded from file System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(this.GetType ()).Location)\Buttons if it has no path 
        /// qualification in the CUI file.
        /// </summary>
        public string LargeImage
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
        /// The small image for this button that AcadImplEx will load and display when the button
        /// is rendered in toolbars and menu items. This image will be loaded from file System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(this.GetType ()).Location)\Buttons if it has no path 
        /// qualification in the CUI file.
        /// </summary>
        public string SmallImage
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

        /// <summary>
        /// Fire notification after loaded images changed
        /// </summary>
        /// <param name="oldImage">Previous image</param>
        /// <param name="newImage">New image</param>
        protected void FireImageUpdated(string oldImage, string newImage)
        {
        }
    }
}
