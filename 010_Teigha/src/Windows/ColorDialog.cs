/*
 * Holds a color dialog's settings: the current color, whether ByBlock and ByLayer choices are
 * included, and which tabs to show. Each member only stores or returns its field, with no checks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Teigha.Core;
using Teigha.Colors;
namespace Teigha.Windows
{
    public sealed class ColorDialog
    {
        internal Color m_currentColor;
        internal bool m_byBlockLayer;
        /// <summary>
        /// The flag values are powers of two, so tabs combine bitwise; for example, ACITab |
        /// TrueColorTab gives 3.
        /// </summary>
        [Flags]
        public enum ColorTabs
        {
            ACITab = 1,
            TrueColorTab = 2,
            ColorBookTab = 4,
        }
        internal ColorDialog.ColorTabs m_colorTabs;
        public void SetDialogTabs(ColorDialog.ColorTabs value)
        {
            this.m_colorTabs = value;
        }
        public Color Color
        {
            get { return this.m_currentColor; }
            set { this.m_currentColor = value; }
        }
        public bool IncludeByBlockByLayer
        {
            get { return this.m_byBlockLayer; }
            set { this.m_byBlockLayer = value; }
        }
    }
}
