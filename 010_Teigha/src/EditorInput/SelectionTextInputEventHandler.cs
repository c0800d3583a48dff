/*
 * Handler signature for SelectionTextInputEventArgs events: sender plus arguments, returns
 * nothing.
 */
namespace Teigha.EditorInput
{
    public delegate void SelectionTextInputEventHandler(object sender, SelectionTextInputEventArgs e);
}
