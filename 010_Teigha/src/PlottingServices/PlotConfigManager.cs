/*
 * Static access to plot configuration. RefreshList has an empty body, and both plot-style
 * collections and StdConfigNames return null, so callers must check for null before enumerating.
 */
using System.Collections.Specialized;

namespace Teigha.PlottingServices
{
  //C++/CLI: Class PlotConfigManager
  public sealed class PlotConfigManager
  {
    public static void RefreshList(RefreshCode refreshCode)
    {
    }
    
    public static StringCollection ColorDependentPlotStyles
    {
      get
      {
        return null;
      }
    }
    
    public static StringCollection NamedPlotStyles
    {
      get
      {
        return null;
      }
    }
    
    public static string StdConfigNames
    {
      get
      {
        return null;
      }
    }
  }
}
