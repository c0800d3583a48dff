/*
 * Handler signature for DraggingEventArgs events: sender plus arguments, no return value.
 */
namespace Teigha.EditorInput
{
    public delegate void DraggingEventHandler(object sender, DraggingEventArgs e);
}
