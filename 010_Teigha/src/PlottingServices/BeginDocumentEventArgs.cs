/*
 * Event data for the start of a plot document. The properties return fixed values: one copy, null
 * document and file names, and true for PlotToFile.
 */
using System;
using System.Runtime.InteropServices;

namespace Teigha.PlottingServices
{
  using msclr;
  //C++/CLI: Class BeginDocumentEventArgs
  public class BeginDocumentEventArgs : EventArgs
  {
    public int Copies
    {
      get
      {
        return 1;
      }
    }
    
    public string DocumentName
    {
      get
      {
        return null;
      }
    }
    
    public string FileName
    {
      get
      {
        return null;
      }
    }
    
    public bool PlotToFile
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        return true;
      }
    }
  }
}
