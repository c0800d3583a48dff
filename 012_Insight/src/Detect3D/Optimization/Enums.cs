/*
 * Layout handling for optimization, shown in property grids through its ItemsSource, plus the
 * internal gene kinds.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Detect3D.Optimization
{
    [ItemsSource(typeof(InitialLayoutOptionsItemsSource))]
    public enum InitialLayoutOptions { Ignore, FreezeLocations, FreezeAnglesAndLocations }
    internal enum GeneType { Location, Azimuth, Declination };

}
