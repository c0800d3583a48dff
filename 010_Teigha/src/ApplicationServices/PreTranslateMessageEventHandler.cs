/*
 * Signature for pre-translate-message handlers, taking the sender and
 * PreTranslateMessageEventArgs.
 */
namespace Teigha.ApplicationServices
{
    public delegate void PreTranslateMessageEventHandler(object sender, PreTranslateMessageEventArgs e);
}
