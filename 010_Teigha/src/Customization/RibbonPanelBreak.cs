namespace Teigha.Customization
{
    public class RibbonPanelBreak : RibbonItem
    {
        public RibbonPanelBreak(RibbonPanelSource parent) : base(parent)
        {
            // The break flags itself; its parent panel is left as it is.
            m_bIsPanelBreak = true;
        }
    }
}
