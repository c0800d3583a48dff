using System;

namespace Teigha.Windows
{
    /// <summary>
    /// This class represents a palette and provides access to and the ability to modify it.
    /// </summary>
    public sealed class Palette
    {
        internal unsafe CFxPalette *m_pImpl;
        internal PaletteSet m_PaletteSet;
        internal System.Windows.Forms.WebBrowser m_Browser;
        internal object m_control;
        /// <summary>
        /// Stores the native pointer, the hosted control and the owning set. Nothing is copied or
        /// validated, so any of them may be null.
        /// </summary>
        internal unsafe Palette(CFxPalette *pPal, object control, PaletteSet PS)
        {
            m_pImpl = pPal;
            m_control = control;
            m_PaletteSet = PS;
        }

        /// <summary>
        /// Gets the name of this palette.
        /// </summary>
        public string Name
        {
            get 
            {
                // Always the empty string, so palettes cannot be told apart by Name.
                return String.Empty;
            }
        }
        /// <summary>
        /// Gets a parent paletteSet.
        /// </summary>
        public PaletteSet PaletteSet
        {
            get
            {
                // The set passed to the constructor, which may be null.
                return m_PaletteSet;
            }
        }
    }
}
