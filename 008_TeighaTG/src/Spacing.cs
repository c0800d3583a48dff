/*
 * Spacing modes; sNone is 0 and the rest follow as 1 to 3.
 */
namespace Teigha.TG {
public enum Spacing {
  sNone = 0,
  sInterCharSpacing,
  sFixedWidthSpacing,
  sAcadInterCharSpacing
}
}
