/*
 * Event data whose constructor ignores its status argument; Status returns CancelAll whatever
 * value was passed in.
 */
using System;

namespace Teigha.PlottingServices
{
  using Teigha.Runtime;
  using msclr;
  //C++/CLI: Class EndPageEventArgs
  public class EndPageEventArgs : EventArgs
  {
    public EndPageEventArgs(SheetCancelStatus status)
    {
    }
    
    public SheetCancelStatus Status
    {
      get
      {
        return SheetCancelStatus.CancelAll;
      }
    }
  }
}
