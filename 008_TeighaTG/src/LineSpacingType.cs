/*
 * Line spacing modes, numbered 0 to 3 in the order declared.
 */
namespace Teigha.TG {
public enum LineSpacingType {
  kExact = 0,
  kAutomatic,
  kFromLineTop,
  kAtLeast
}
}
