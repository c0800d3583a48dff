/*
 * Highlight toggle; the othersOff parameter defaults to true when callers omit it.
 */
namespace Insight.Common.Interfaces
{
    interface IHighlight
    {
        void Highlight(bool on, bool othersOff = true);
    }
}
