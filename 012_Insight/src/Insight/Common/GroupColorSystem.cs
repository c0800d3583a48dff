/*
 * Serializable group colour choice; grid options come from GroupColorSystemItemsSource.
 */
using System;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.Common
{
    [ItemsSource(typeof(GroupColorSystemItemsSource))]
    [Serializable]
    public enum GroupColorSystem { Default, Group }
}
