/*
 * Handler signature for PromptPointResultEventArgs events: sender plus arguments, returns nothing.
 */
namespace Teigha.EditorInput
{
    public delegate void PromptPointResultEventHandler(object sender, PromptPointResultEventArgs e);
}
