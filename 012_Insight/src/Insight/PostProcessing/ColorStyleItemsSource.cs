/*
 * Supplies the three ColorStyle choices, each with a display label, as drop-down items for an
 * Xceed PropertyGrid.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.PostProcessing
{
    public class ColorStyleItemsSource :
     IItemsSource
    {
        public ItemCollection GetValues()
        {
            return
             new ItemCollection(){
       { ColorStyle.DefaultColorMap, "Default Color Map" },
            { ColorStyle.ColorMap, "Color Map" },
            { ColorStyle.Constant, "Constant" }
      };
        }
    }
}
