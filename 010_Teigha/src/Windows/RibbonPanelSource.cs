using Teigha.Core;
using Teigha.Ribbon;
namespace Teigha.Windows
{
    /// <summary>
    /// Wrap CFxUIRibbonPanel.
    /// </summary>
    public class RibbonPanelSource
    {
        /// <summary>
        /// Keeps the C/C++ object pointer.
        /// </summary>
        internal unsafe CFxUIRibbonPanel* m_Pannel;
        /// <summary>
        /// Item list for this panel; not created here, so it stays null until assigned.
        /// </summary>
        internal RibbonItemCollection m_Items;
        /// <summary>
        /// Managed-only construction leaves the native pointer null.
        /// </summary>
        public RibbonPanelSource()
        {
        }
        /// The Panel Source only Wraps the CFxUIRibbonPanel.
        internal unsafe RibbonPanelSource(CFxUIRibbonPanel* pImpl)
        {
            // Stored without a copy; the native panel must outlive this wrapper.
            m_Pannel = pImpl;
        }
    }
}
