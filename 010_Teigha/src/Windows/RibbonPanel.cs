/*
 * Wraps a RibbonPanelSource for the Windows layer. Each new RibbonPanel creates its own source,
 * and Source can later swap it for another source, or for null, without any check.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Teigha.Customization;
using tcdb = System.ComponentModel.TypeConverter.StandardValuesCollection;
using dt = System.Type;
using tcd = System.ComponentModel.TypeConverterAttribute;

namespace Teigha.Windows
{
    public class RibbonPanel
    {
        private RibbonPanelSource m_PanelSource = null;

        public RibbonPanel()
        {
            m_PanelSource = new RibbonPanelSource();
        }

        public RibbonPanelSource Source
        {
            get
            {
                return m_PanelSource;
            }
            // Assigning replaces only the reference; the previous source is not detached or
            // copied.
            set
            {
                m_PanelSource = value;
            }
        }
    }
}
