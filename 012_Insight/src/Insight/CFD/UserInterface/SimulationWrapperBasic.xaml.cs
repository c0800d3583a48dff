/*
 * Code-behind for a user control whose assembly-internal constructor only loads its XAML layout.
 */
namespace Insight.CFD.UserInterface
{
	using System.Xml.Serialization;
	using System.Windows;
	using System.Windows.Controls;
	using InFlux;
	
	
	public partial class SimulationWrapperBasic : UserControl
	{
		internal SimulationWrapperBasic()
		{
			InitializeComponent();
		}
	}
}
