/*
 * Serializable set of three first-derivative schemes, numbered 0 to 2 in declared order.
 */
namespace Insight.Octrees
{
    [System.Serializable]
    public enum FirstDerivativeScheme
    {
        FOU,
        SOU,
        CDS
    }
}
