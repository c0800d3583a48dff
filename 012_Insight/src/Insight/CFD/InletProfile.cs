/*
 * Internal inlet profile choice: Standard (value 0, the default) or ABL.
 */
namespace Insight.CFD
{
    enum InletProfile { Standard, ABL }
}
