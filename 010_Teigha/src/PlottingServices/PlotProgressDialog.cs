/*
 * Plot progress dialog whose constructor ignores the preview flag, sheet count and cancel-button
 * option. Destroy and the four begin and end notifications have empty bodies, IsSingleSheetPlot
 * returns true even for a sheetCount above one, and PlotMsgString reads null after any set.
 */
using System.Runtime.InteropServices;

namespace Teigha.PlottingServices
{
  using msclr;
  //C++/CLI: Class PlotProgressDialog
  public sealed class PlotProgressDialog
  {
    public PlotProgressDialog([MarshalAs(UnmanagedType.U1)] bool isPreview, int sheetCount, [MarshalAs(UnmanagedType.U1)] bool showCancelSheetButton)
    {
    }
    
    public void Destroy()
    {
    }
    
    public void OnBeginPlot()
    {
    }
    
    public void OnBeginSheet()
    {
    }
    
    public void OnEndPlot()
    {
    }
    
    public void OnEndSheet()
    {
    }
    
    public bool IsSingleSheetPlot
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        return true;
      }
    }
    
    public string PlotMsgString
    {
      get
      {
        return null;
      }
      set
      {
      }
    }
  }
}
