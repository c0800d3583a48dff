/*
 * Handler signature for PromptForEntityEndingEventArgs events: sender plus arguments, returns
 * nothing.
 */
namespace Teigha.EditorInput
{
    public delegate void PromptForEntityEndingEventHandler(object sender, PromptForEntityEndingEventArgs e);
}
