/*
 * Observable collection of RibbonCommandItem objects, adding nothing to
 * RibbonObservableCollection.
 */
using Teigha.Private.Windows;
namespace Teigha.Windows
{
    [System.Reflection.DefaultMember("Item")]
    public class RibbonCommandItemCollection : RibbonObservableCollection<RibbonCommandItem>
    {
    }
}
