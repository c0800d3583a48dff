namespace Teigha.Customization
{
    /// <summary>
    /// A button that represents a data bound drop down list. This can be used for displaying a color drop down list or similar.
    /// </summary>
    /// <remarks>
    /// This class is not marked as abstract as it is necessary to define clone functionality.
    /// However, it is *not* recommended that this class is used alone as it does not provide
    /// all the required functionality to be persisted correctly.  This will change in the future.
    /// </remarks>
    public class RibbonDataBoundDropDown : RibbonItem, IImageContainer
    {
        public RibbonDataBoundDropDown(CustomizationElement parent) : base(parent)
        {
        }

        /// <summary>
        /// Creates the drop-down with a null parent.
        /// </summary>
        public RibbonDataBoundDropDown() : base(null)
        {
        }

        /// <summary>
        /// The button style when displayed.  Note that this is treated in a special way when rendering.  If you specify the
        /// style as anything but Small, Large or LargeWithHorizontalText it is treated as Small.  If you specify Small, Large or 
        /// LargeWithHorizontalText when the control is displayed the image and text take up all of the button space.
        /// </summary>
        public RibbonButtonStyle ButtonStyle
        {
            get
            {
                // The getter always returns LargeWithHorizontalText, whatever was set.
                return RibbonButtonStyle.LargeWithHorizontalText;
            }
            set
            {
            }
        }

        /// <summary>
        /// The classic UI equivalent of a popup list, dropdown list style.
        /// </summary>
        public RibbonSplitButtonListStyle ListStyle
        {
            get
            {
                return RibbonSplitButtonListStyle.Descriptive;
            }
            set
            {
            }
        }

        /// <summary>
        /// The small image for this button that AcadImplEx will load and display when the button
        /// is rendered in toolbars and menu items. This image will be loaded from file System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(this.GetType ()).Location)\Buttons if it has no 
        /// path qualification.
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
        /// The large image for this button that AcadImplEx will load and display when the button
        /// is rendered in a ribbon panel. This image will be loaded from file SmallImageUnknown if it has no 
        /// path qualification.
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
        /// Fill element properties into property bag
        /// </summary>
        /// <param name="bag">Bag of properties of the element</param>
        public override void FillPropertyBag(IPropertyBag bag)
        {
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

        private void FireImageUpdated(string oldImage, string newImage)
        {
        }
    }
}
