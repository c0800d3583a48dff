/*
 * Handler signature for PromptAngleOptionsEventArgs events: sender plus arguments, returns
 * nothing.
 */
namespace Teigha.EditorInput
{
    public delegate void PromptAngleOptionsEventHandler(object sender, PromptAngleOptionsEventArgs e);
}
