/*
 * Signature for begin-double-click handlers, taking the sender and a BeginDoubleClickEventArgs.
 */
namespace Teigha.ApplicationServices
{
    public delegate void BeginDoubleClickEventHandler(object sender, BeginDoubleClickEventArgs e);
}
