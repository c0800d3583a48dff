/*
 * Handler signature for PromptStringResultEventArgs events: sender plus arguments, returns
 * nothing.
 */
namespace Teigha.EditorInput
{
    public delegate void PromptStringResultEventHandler(object sender, PromptStringResultEventArgs e);
}
