/*
 * Event data whose constructor ignores its status argument; Status returns CanceledByCaller
 * whatever value was passed in.
 */
using System;

namespace Teigha.PlottingServices
{
  using Teigha.Runtime;
  using msclr;
  //C++/CLI: Class EndPlotEventArgs
  public class EndPlotEventArgs : EventArgs
  {
    public EndPlotEventArgs(PlotCancelStatus status)
    {
    }
    
    public PlotCancelStatus Status
    {
      get
      {
        return PlotCancelStatus.CanceledByCaller;
      }
    }
  }
}
