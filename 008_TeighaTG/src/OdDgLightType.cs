/*
 * Light kinds numbered 2 to 6, with kLastType repeating kOpenSky as the top value.
 */
namespace Teigha.TG {

public enum OdDgLightType {
  kDistant = 2,
  kPoint = 3,
  kSpot = 4,
  kArea = 5,
  kOpenSky = 6,
  kLastType = kOpenSky
}

}
