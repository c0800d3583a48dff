/*
 * Shared Insight enums for time, silhouettes, updates and products.
 */
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight
{
    public enum TimePreference { Local, UTC };

    [ItemsSource(typeof(SilhoutteModeItemsSource))]
    public enum SilhoutteMode { Never, LastFrame, Always }
    public enum UpdateOptions { Automatic, Manual }

    /// <summary>
    /// The values are explicit and skip 3 and 5 to 9, so stored or cast numbers must keep exactly
    /// these values.
    /// </summary>
    public enum Products { Base = 0, Detect3D = 1, inFlux = 2, ifxSolve = 4, LicenseManager = 10 }
}
