using System;

namespace Teigha.Customization
{
    /// <summary>
    /// Base class for menu item instances.
    /// </summary>
    public abstract class PopMenuItemBase : CustomizationElement
    {
        /// <summary>
        /// The base returns a null native pointer. Items backed by a native object override this
        /// method.
        /// </summary>
        internal virtual unsafe CFxUIMenuItem* getUIImpl()
        {
            return (CFxUIMenuItem*)IntPtr.Zero;
        }

        internal PopMenuItemBase(ElementBase parent) : base(parent)
        {
        }

        /// <summary>
        /// A parent of the item
        /// </summary>
        public PopMenu Parent
        {
            get
            {
                // Reads m_Parent as a PopMenu. The setter only accepts PopMenu, so the cast holds
                // for values assigned through it.
                return (PopMenu)(object)m_Parent;
            }
            set
            {
                m_Parent = value;
            }
        }
    }
}
