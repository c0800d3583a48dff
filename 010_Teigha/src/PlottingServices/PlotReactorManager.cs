/*
 * Declares a sealed class, PlotReactorManager, that has no members and no behaviour.
 */
using Teigha.Core;
namespace Teigha.PlottingServices
{
    public sealed class PlotReactorManager
    {
    }
}
