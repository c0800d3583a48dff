/*
 * Ribbon item sizes: Standard = 0 is the default, Large = 1.
 */
namespace Teigha.Windows
{
    public enum RibbonItemSize
    {
        Standard,
        Large,
    }
}
