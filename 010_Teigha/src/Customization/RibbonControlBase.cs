namespace Teigha.Customization
{
    /// <summary>
    /// Base class for ribbon controls.  Internal use only.
    /// </summary>
    public class RibbonControlBase : RibbonItem
    {
        /// Ctor.  For internal use only.
        public RibbonControlBase(CustomizationElement parent) : base(parent)
        {
        }

        /// Ctor.  For internal use.
        public RibbonControlBase() : base(null)
        {
        }
    }
}
