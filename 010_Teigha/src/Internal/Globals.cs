/*
 * Public class with empty static and instance constructors and no other members.
 */
using System.Windows;

namespace Teigha.Internal
{
  using Teigha.Windows;
  using Teigha.Colors;
  using Teigha.Geometry;
  using Teigha.Runtime;
  using msclr;
  //C++/CLI: Class Globals
  public class Globals
  {
    static Globals()
    {
    }

    public Globals()
    {
    }
  }
}
