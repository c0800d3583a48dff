/*
 * Eighteen colormap names numbered 0 to 17 in declared order, with Jet at 0 as the default.
 */
namespace Insight.UserInterface
{
    public enum Colormap
    {
        Jet,
        Parula,
        Viridis,
        Plasma,
        Magma,
        Inferno,
        BlackBody,
        Kindlmann,
        ExtendedKindlmann,
        Spring,
        Summer,
        Autumn,
        Winter,
        Hot,
        Cool,
        Gray,
        Jet2,
        JetParaview
    }
}
