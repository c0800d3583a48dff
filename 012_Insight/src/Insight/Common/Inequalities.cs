/*
 * Internal comparison kinds: GreaterThan, LessThan, EqualTo and Between.
 */
namespace Insight.Common
{
    enum Inequalities {GreaterThan, LessThan, EqualTo, Between}
}
