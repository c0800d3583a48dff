/*
 * Handler signature for RolloverEventArgs events: sender plus arguments, returns nothing.
 */
namespace Teigha.EditorInput
{
    public delegate void RolloverEventHandler(object sender, RolloverEventArgs e);
}
