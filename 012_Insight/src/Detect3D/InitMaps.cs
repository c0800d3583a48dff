/*
 * Supplies the fixed value-and-label choice lists that the Xceed PropertyGrid shows in dropdown
 * editors for the zone type, zone filleting type and fire coverage method enums. Each GetValues
 * call builds a new collection.
 */
using System.Linq;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Detect3D
{
	public class ZoneTypeItemsSource : IItemsSource
	{
		public ItemCollection GetValues()
		{
			ItemCollection retList = new ItemCollection();

			// Each Add pairs a stored enum value with its displayed label, and the order of the
			// Add calls is the order shown.
			retList.Add(ZoneType.Fire, "Fire Mapping Only");
			retList.Add(ZoneType.Gas, "Gas Mapping Only");
			retList.Add(ZoneType.FireAndGas, "Fire and Gas Mapping");

			return retList;
		}
	}


	public class ZoneFilletingTypeItemsSource : IItemsSource
	{
		public ItemCollection GetValues()
		{
			ItemCollection retList = new ItemCollection();
			retList.Add(ZoneFilletingType.None, "None");
			retList.Add(ZoneFilletingType.All, "All");
			retList.Add(ZoneFilletingType.TopOnly, "Top Only");
			retList.Add(ZoneFilletingType.SidesOnly, "Sides Only");
			retList.Add(ZoneFilletingType.TopAndSides, "Top and Sides");
			retList.Add(ZoneFilletingType.XSidesOnly, "x-Sides Only");
			retList.Add(ZoneFilletingType.YSidesOnly, "y-Sides Only");

			return retList;
		}
	}

	public class FireCoverageMethodItemsSource : IItemsSource
	{

		public ItemCollection GetValues()
		{
			ItemCollection retList = new ItemCollection();

			retList.Add(FireCoverageMethod.Point, "Geographic: Point");
			// The labels do not follow the enum names here: VariableBox is shown as "Area", and
			// Box is shown as "Area (Fixed)".
			retList.Add(FireCoverageMethod.VariableBox, "Geographic: Area");
			retList.Add(FireCoverageMethod.Box, "Geographic: Area (Fixed)");

			return retList;
		}
	}
}
