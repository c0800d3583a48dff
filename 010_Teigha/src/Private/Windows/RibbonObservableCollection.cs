/*
 * Generic observable collection used as the base of the ribbon tab, panel, item and command item
 * collections; it adds no members of its own.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace Teigha.Private.Windows
{
    [System.Reflection.DefaultMember("Item")]
    public class RibbonObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
    }
}
