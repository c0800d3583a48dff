/*
 * Handler signature for PromptEntityOptionsEventArgs events: sender plus arguments, returns
 * nothing.
 */
namespace Teigha.EditorInput
{
    public delegate void PromptEntityOptionsEventHandler(object sender, PromptEntityOptionsEventArgs e);
}
