/*
 * Handler signature for DraggingEndedEventArgs events: sender plus arguments, no return value.
 */
namespace Teigha.EditorInput
{
    public delegate void DraggingEndedEventHandler(object sender, DraggingEndedEventArgs e);
}
