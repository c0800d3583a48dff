/*
 * Two toolbar positions; Above is 0 and so is the enum's default value, and Below is 1.
 */
namespace Teigha.Customization
{
    public enum QuickAccessToolbarOrientation
    {
        Above = 0,
        Below = 1
    }
}
