/*
 * Prompt outcome codes; no member is zero, so default(PromptStatus) names none.
 */
namespace Teigha.EditorInput
{
    public enum PromptStatus
    {
        Cancel = -5002,
        Error = -5001,
        Keyword = -5005,
        Modeless = 5027,
        None = 5000,
        OK = 5100,
        Other = 5028
    }
}
