/*
 * Two private DWF 3D publishing flags whose getters both return true and whose setters ignore the
 * value, so a read after any set still gives true.
 */
using System.Runtime.InteropServices;

namespace Teigha.PlottingServices
{
  using msclr;
  //C++/CLI: Class Dwf3dOptions
  public class Dwf3dOptions
  {
    private bool GroupByXrefHierarchy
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
    
    private bool PublishWithMaterials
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
  }
}
