using System;

namespace Teigha.PlottingServices
{
  using msclr;
  //C++/CLI: Class BeginPageEventArgs
  public class BeginPageEventArgs : EventArgs
  {
  }
}
