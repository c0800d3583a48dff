/*
 * Settable up-to-date flag; IAnalysisObject inherits it, so analysis objects carry it.
 */
namespace Insight.Common.Interfaces
{
    public interface IUpToDate
    {
        bool IsUpToDate { get; set; }
    }
}
