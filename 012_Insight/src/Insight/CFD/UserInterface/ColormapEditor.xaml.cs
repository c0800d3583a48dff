/*
 * Fills the colour map editor's combo boxes: the colour method list comes from
 * ColorStyleItemsSource, and both palette boxes share the standard colour map names.
 */
using Insight.UserInterface;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Insight.PostProcessing;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for ColormapEditor.xaml
    /// </summary>
    public partial class ColormapEditor : UserControl
    {
        public ColormapEditor()
        {
            InitializeComponent();
            ColorStyleItemsSource source = new ColorStyleItemsSource();
            comboboxMethod.ItemsSource = source.GetValues();
            // ColorMap here resolves to the CFD ColorMap in this namespace, so the names are
            // reached through that class.
            comboboxPalette.ItemsSource = ColorMap.StandardColorMapNames;
            comboboxPaletteDefault.ItemsSource = ColorMap.StandardColorMapNames;
        }
    }
}
