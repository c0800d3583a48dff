/*
 * Handler signature for PointMonitorEventArgs events: sender plus arguments, returns nothing.
 */
namespace Teigha.EditorInput
{
    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);
}
