/*
 * Observable collection of ApplicationMenuItem objects; it adds nothing to ObservableCollection
 * and raises the standard change notifications.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Teigha.Core;
using Teigha.Ribbon;
namespace Teigha.Windows
{
    [System.Reflection.DefaultMember("Item")]
    public class ApplicationMenuItemCollection : System.Collections.ObjectModel.ObservableCollection<ApplicationMenuItem>
    {
    }
}
