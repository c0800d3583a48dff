/*
 * Translation by dx, dy and dz; update defaults to false when omitted.
 */
namespace Insight.Common.Interfaces
{
    interface ITranslate
    {
        void Translate(double dx, double dy, double dz, bool update = false);
    }
}
