/*
 * Handler signature for PromptPointOptionsEventArgs events: sender plus arguments, returns
 * nothing.
 */
namespace Teigha.EditorInput
{
    public delegate void PromptPointOptionsEventHandler(object sender, PromptPointOptionsEventArgs e);
}
