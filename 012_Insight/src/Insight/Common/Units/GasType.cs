/*
 * Gas classification: Combustible (value 0, the default) or Toxic.
 */
namespace Insight.Common.Units
{
    public enum GasType { Combustible, Toxic }
}
