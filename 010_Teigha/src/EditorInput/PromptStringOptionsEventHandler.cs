/*
 * Handler signature for PromptStringOptionsEventArgs events: sender plus arguments, returns
 * nothing.
 */
namespace Teigha.EditorInput
{
    public delegate void PromptStringOptionsEventHandler(object sender, PromptStringOptionsEventArgs e);
}
