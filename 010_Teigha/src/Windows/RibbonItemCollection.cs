/*
 * Observable collection of RibbonItem objects, adding nothing to RibbonObservableCollection.
 */
using Teigha.Private.Windows;
namespace Teigha.Windows
{
    [System.Reflection.DefaultMember("Item")]
    public class RibbonItemCollection : RibbonObservableCollection<RibbonItem>
    {
    }
}
