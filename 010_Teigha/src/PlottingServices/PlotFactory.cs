/*
 * ProcessPlotState returns BackgroundPlot on every read.
 */
namespace Teigha.PlottingServices
{
  using msclr;

  //C++/CLI: Class PlotFactory
  public sealed class PlotFactory
  {
    public static ProcessPlotState ProcessPlotState
    {
      get
      {
        return ProcessPlotState.BackgroundPlot;
      }
    }
  }
}
