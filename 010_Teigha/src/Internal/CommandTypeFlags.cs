/*
 * Command kinds coded consecutively 0 to 5, with NoneCmd as zero.
 */
namespace Teigha.Internal
{
    public enum CommandTypeFlags
    {
        NoneCmd = 0,
        CoreCmd = 1,
        ARXCmd = 2,
        LispCmd = 3,
        ActionMacroCmd = 4,
        SetvarCmd = 5
    }
}
