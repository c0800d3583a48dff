/*
 * Distance unit formats coded 1 to 5, listed out of numeric order, with Current at -1.
 */
using System;
namespace Teigha.Runtime
{
    public enum DistanceUnitFormat
    {
        Architectural   = 4,
        Current 	= -1,
        Decimal 	= 2,
        Engineering 	= 3,
        Fractional	= 5,
        Scientific	= 1
     }
}
