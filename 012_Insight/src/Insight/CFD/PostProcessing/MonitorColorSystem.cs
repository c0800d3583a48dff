/*
 * Serializable monitor colour choice; property-grid options come from
 * MonitorColorSystemItemsSource.
 */
using System;
using Insight.Common;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;


namespace Insight.CFD.PostProcessing
{
    [ItemsSource(typeof(MonitorColorSystemItemsSource))]
    [Serializable]
    public enum MonitorColorSystem { Default, Group }
}
