/*
 * Code-behind for an embedded user control whose internal constructor only builds the XAML-defined
 * layout.
 */
namespace Insight.CFD.UserInterface
{
  using System.Windows.Controls;
  using Microsoft.Win32;
  using InFlux;
  using Insight.CFD.PostProcessing;
  using Insight.Common;

  /// <summary>
  /// Interaction logic for InflowUC.xaml
  /// </summary>
  public partial class InflowUC : UserControl
  {
    internal InflowUC()
    {
      InitializeComponent();
    }

  }

}
