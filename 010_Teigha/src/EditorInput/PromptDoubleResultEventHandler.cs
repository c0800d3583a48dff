/*
 * Handler signature for PromptDoubleResultEventArgs events: sender plus arguments, returns
 * nothing.
 */
namespace Teigha.EditorInput
{
    public delegate void PromptDoubleResultEventHandler(object sender, PromptDoubleResultEventArgs e);
}
