/*
 * Signature for layout-switched handlers; the arguments parameter is named Args.
 */
namespace Teigha.ApplicationServices
{
    public delegate void LayoutSwitchedEventHandler(object sender, LayoutSwitchedEventArgs Args);
}
