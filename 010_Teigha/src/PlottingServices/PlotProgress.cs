/*
 * Abstract plot progress object built on DisposableWrapper that keeps no state: every setter
 * discards its value and each getter returns a constant. Both cancellation queries return true, so
 * a loop that polls IsPlotCancelled or IsSheetCancelled stops at its first check. All four range
 * bounds and both positions read 0, so each range width works out to 0 - 0 = 0.
 */
using System;
using System.Runtime.InteropServices;

namespace Teigha.PlottingServices
{
  using Teigha.Colors;
  using Teigha.Runtime;
  using msclr;
  //C++/CLI: Class PlotProgress
  public abstract class PlotProgress : DisposableWrapper
  {
    public PlotProgress()
    {
    }

    /// <summary>
    /// Has an empty body, so calling it has no effect on any property.
    /// </summary>
    public void Heartbeat()
    {
    }
    
    public bool IsPlotCancelled
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        return true;
      }
    }
    
    public bool IsSheetCancelled
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        return true;
      }
    }
    
    public bool IsVisible
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        return true;
      }
      [param: MarshalAs(UnmanagedType.U1)]
      set
      {
      }
    }
    
    public int LowerPlotProgressRange
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }
    
    public int LowerSheetProgressRange
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }
    
    /// <summary>
    /// Typed as Enum and returning null, so unboxing the value into a specific enum type throws
    /// NullReferenceException.
    /// </summary>
    public Enum PlotCancelStatus
    {
      get
      {
        return null;
      }
      set
      {
      }
    }
    
    public int PlotProgressPos
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }
    
    /// <summary>
    /// Reads CancelAll regardless of any value assigned.
    /// </summary>
    public SheetCancelStatus SheetCancelStatus
    {
      get
      {
        return SheetCancelStatus.CancelAll;
      }
      set
      {
      }
    }
    
    public int SheetProgressPos
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }
    
    /// <summary>
    /// Reads null even after a message has been assigned.
    /// </summary>
    public string StatusMsgString
    {
      get
      {
        return null;
      }
      set
      {
      }
    }
    
    public int UpperPlotProgressRange
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }
    
    public int UpperSheetProgressRange
    {
      get
      {
        return 0;
      }
      set
      {
      }
    }
  }
}
