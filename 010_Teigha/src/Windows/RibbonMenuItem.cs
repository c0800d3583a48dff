using Teigha.Core;
using Teigha.Ribbon;
namespace Teigha.Windows
{
    /// <summary>
    /// Base class for ApplicationMenu and SubMenu Items.
    /// </summary>
    public abstract class RibbonMenuItem : RibbonCommandItem
    {
        /// <summary>
        /// Managed-only construction leaves the native pointer null.
        /// </summary>
        public RibbonMenuItem()
            :base()
        {
        }
        internal unsafe RibbonMenuItem(CFxUIRibbonItem* pImpl)
            : base(pImpl)
        {
        }
        /// <summary>
        /// Specifies whether this item has child items.
        /// </summary>
        public bool HasItems
        {
            // Always false and Items is always null, so callers cannot reach child items through
            // these members.
            get { return false; }
        }
        /// <summary>
        /// RibbonItemCollection class.
        /// </summary>
        public RibbonItemCollection Items
        {
            get { return null; }
        }
    }
}
