/*
 * Handler signature for SelectionRemovedEventArgs events: sender plus arguments, returns nothing.
 */
namespace Teigha.EditorInput
{
    public delegate void SelectionRemovedEventHandler(object sender, SelectionRemovedEventArgs e);
}
