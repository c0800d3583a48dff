using Insight.CFD;

namespace Insight.CFD
{
    /// <summary>
    /// The soot models that can be used to describe combustion / chemical reactions within a gas
    /// </summary>
    public enum SootModels { None, Magnussen, FOX }
}
