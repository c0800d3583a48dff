/*
 * Observable collection of RibbonPanel objects, adding nothing to RibbonObservableCollection.
 */
using Teigha.Private.Windows;
namespace Teigha.Windows
{
    [System.Reflection.DefaultMember("Item")]
    public class RibbonPanelCollection : RibbonObservableCollection<RibbonPanel>
    {
    }
}
