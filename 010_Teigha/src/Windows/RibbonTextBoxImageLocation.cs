/*
 * Text box image locations: InsideLeft = 0, InsideRight = 1, Left = 2.
 */
namespace Teigha.Windows
{
    public enum RibbonTextBoxImageLocation
    {
        InsideLeft,
        InsideRight,
        Left,
    }
}
