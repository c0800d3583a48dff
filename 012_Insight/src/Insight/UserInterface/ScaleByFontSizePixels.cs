using System;
using System.Windows;
using System.Windows.Markup;

namespace Insight
{
    /// <summary>
    /// XAML size in pixels scaled with the system's message font, so that icons and buttons grow
    /// with larger text settings: {Insight:ScaleByFontSizePixels 16} is 16 at the usual 12-point font.
    /// </summary>
    public class ScaleByFontSizePixels : MarkupExtension
    {
        public double Pixels { get; set; }

        public ScaleByFontSizePixels(double pixels) { Pixels = pixels; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Pixels * SystemFonts.MessageFontSize / 12.0;
        }
    }
}
