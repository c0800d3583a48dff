/*
 * Handler signature taking a sender and ToolbarNameChangedEventArgs, returning nothing.
 */
namespace Teigha.Customization
{
    public delegate void ToolbarNameChangedEventHandler(object sender, ToolbarNameChangedEventArgs e);
}
