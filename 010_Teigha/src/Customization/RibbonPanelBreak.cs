namespace Teigha.Customization
{
    public class RibbonPanelBreak : RibbonItem
    {
        public RibbonPanelBreak(RibbonPanelSource parent) : base(parent)
        {
            // Adding a break marks the whole parent panel as broken; the flag is set at
            // construction and nothing here clears it.
            parent.m_bIsPanelBreak = true;
        }
    }
}
