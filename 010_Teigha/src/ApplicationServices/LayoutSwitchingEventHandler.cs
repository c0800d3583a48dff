/*
 * Signature for layout-switching handlers; the arguments parameter is named Args.
 */
namespace Teigha.ApplicationServices
{
    public delegate void LayoutSwitchingEventHandler(object sender, LayoutSwitchingEventArgs Args);
}
