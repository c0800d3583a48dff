/*
 * Two alarm voting levels, with Lo as 0 and Hi as 1.
 */
namespace Insight.Risk
{ 
    public enum AlarmVoting
    {
        Lo,           //default value
        Hi
    }
}
