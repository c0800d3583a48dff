/*
 * Handler signature for SelectionAddedEventArgs events: sender plus arguments, returns nothing.
 */
namespace Teigha.EditorInput
{
    public delegate void SelectionAddedEventHandler(object sender, SelectionAddedEventArgs e);
}
