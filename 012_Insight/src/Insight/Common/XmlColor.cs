using System.Drawing;
using System.Globalization;
using System.Xml.Serialization;

namespace Insight.Common
{
    /// <summary>
    /// XML form of a System.Drawing.Color (for properties marked XmlElement(Type = typeof(XmlColor))):
    /// the colour is written as its ARGB value in hexadecimal, e.g. "FF8000C0".
    /// </summary>
    public class XmlColor
    {
        private Color color = Color.Black;

        public XmlColor() { }

        public XmlColor(Color color) { this.color = color; }

        [XmlText]
        public string Argb
        {
            get { return color.ToArgb().ToString("X8"); }
            set { color = Color.FromArgb(int.Parse(value, NumberStyles.HexNumber)); }
        }

        public static implicit operator Color(XmlColor x) { return x.color; }

        public static implicit operator XmlColor(Color c) { return new XmlColor(c); }
    }
}
