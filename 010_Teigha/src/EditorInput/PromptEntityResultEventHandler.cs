/*
 * Handler signature for PromptEntityResultEventArgs events: sender plus arguments, returns
 * nothing.
 */
namespace Teigha.EditorInput
{
    public delegate void PromptEntityResultEventHandler(object sender, PromptEntityResultEventArgs e);
}
