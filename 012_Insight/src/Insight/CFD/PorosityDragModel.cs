/*
 * Porosity drag model choice: Ergun, PerforatedPlate or KFX; Ergun is the default.
 */
namespace Insight.CFD
{
    public enum PorosityDragModel { Ergun, PerforatedPlate, KFX }
}
