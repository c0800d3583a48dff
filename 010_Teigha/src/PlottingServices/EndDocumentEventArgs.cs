/*
 * Event data whose constructor ignores its status argument; Status returns CanceledByCaller
 * whatever value was passed in.
 */
using System;

namespace Teigha.PlottingServices
{
  using Teigha.Runtime;
  using msclr;
  //C++/CLI: Class EndDocumentEventArgs
  public class EndDocumentEventArgs : EventArgs
  {
    public EndDocumentEventArgs(PlotCancelStatus status)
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
