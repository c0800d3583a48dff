using System.Windows;

namespace Teigha.Internal.Windows
{
  //C++/CLI: Class HostEventArgs
  public class HostEventArgs : RoutedEventArgs
  {
  }
}
