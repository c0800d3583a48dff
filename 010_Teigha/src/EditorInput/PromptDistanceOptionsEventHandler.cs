/*
 * Handler signature for PromptDistanceOptionsEventArgs events: sender plus arguments, returns
 * nothing.
 */
namespace Teigha.EditorInput
{
    public delegate void PromptDistanceOptionsEventHandler(object sender, PromptDistanceOptionsEventArgs e);
}
