/*
 * Handler signature for PromptIntegerResultEventArgs events: sender plus arguments, returns
 * nothing.
 */
namespace Teigha.EditorInput
{
    public delegate void PromptIntegerResultEventHandler(object sender, PromptIntegerResultEventArgs e);
}
