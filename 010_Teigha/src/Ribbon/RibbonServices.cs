using System;

using Teigha.Internal.Windows;
using Teigha.Ribbon;

namespace Teigha.Ribbon
{
    /// <summary>
    /// This class provides services which create and manage the global ribbon interface.
    /// </summary>
    static public class RibbonServices
    {
        /// <summary>
        /// Static, so subscribers stay referenced for the lifetime of the AppDomain unless they
        /// unsubscribe.
        /// </summary>
        private static EventHandler m_pRibbonPaletteSetCreated;

        /// <summary>
        /// Created lazily on first access to RibbonPaletteSet.
        /// </summary>
        internal static RibbonPaletteSet m_RibbonPaletteSet;
        /// <summary>
        /// Gets the PRibbonPaletteSet that displays the application ribbon. 
        /// </summary>
        public static RibbonPaletteSet RibbonPaletteSet
        {
            get
            {
                // Lazy creation with no lock. Two threads that both see null would each create
                // their own instance, so only first access from a single (UI) thread keeps a
                // single instance.
                if (m_RibbonPaletteSet == null)
                {
                    m_RibbonPaletteSet = new  RibbonPaletteSet();
                }
                return m_RibbonPaletteSet;
            }
        }

        /// <summary>
        /// Executed after the PRibbonPaletteSet was created and after its initial contents are loaded and displayed in the application window.
        /// </summary>
        public static event System.EventHandler RibbonPaletteSetCreated
        {
            add
            {
                m_pRibbonPaletteSetCreated += value;
            }
            remove
            {
                m_pRibbonPaletteSetCreated -= value;
            }
        }
        /// <summary>
        /// Does nothing when there are no subscribers. If a handler throws, the handlers after it
        /// are not called.
        /// </summary>
        internal static void raise_RibbonPaletteSetCreated(object sender, System.EventArgs e)
        {
            if (m_pRibbonPaletteSetCreated != null)
                m_pRibbonPaletteSetCreated(sender, e);
        }
    }
}
