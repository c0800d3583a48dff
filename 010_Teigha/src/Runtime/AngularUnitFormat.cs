/*
 * Angular unit formats coded 0 to 4, with Current at -1.
 */
namespace Teigha.Runtime
{
    public enum AngularUnitFormat
    {
        Current 	= -1,
        Degrees 	= 0,
        DegreesMinutesSeconds = 1,
        Grads			= 2,
        Radians		= 3,
        Surveyor		= 4
    }
}
