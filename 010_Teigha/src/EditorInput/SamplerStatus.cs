/*
 * Sampler results in listed order: OK = 0, NoChange = 1, Cancel = 2.
 */
namespace Teigha.EditorInput
{
    public enum SamplerStatus
    {
        OK,
        NoChange,
        Cancel
    };
}
