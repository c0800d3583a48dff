/*
 * Number display choice: Scientific (value 0, the default), General or Exponential.
 */
namespace Insight.CFD.PostProcessing
{
    public enum NumberFormat { Scientific, General, Exponential }
}
