/*
 * Observable collection of RibbonTab objects, adding nothing to RibbonObservableCollection.
 */
using Teigha.Private.Windows;
namespace Teigha.Windows
{
    [System.Reflection.DefaultMember("Item")]
    public class RibbonTabCollection : RibbonObservableCollection<RibbonTab>
    {
    }
}
