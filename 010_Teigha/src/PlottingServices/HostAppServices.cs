/*
 * UpdatePlotJobStatus accepts a status and a message and has an empty body.
 */
namespace Teigha.PlottingServices
{
  //C++/CLI: Class HostAppServices
  public sealed class HostAppServices
  {
    public static void UpdatePlotJobStatus(AppPlotStatus status, string message)
    {
    }
  }
}
