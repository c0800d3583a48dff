/*
 * Supplies a property grid editor with the selectable smoothing methods, pairing each enum value
 * with its display label.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.Maths
{
	public class SmoothingMethodItemsSource : IItemsSource
	{
		public ItemCollection GetValues()
		{
			return new ItemCollection
			{
				{ SmoothingMethod.None, "None" },
				{ SmoothingMethod.Laplacian, "Laplacian" },
				{ SmoothingMethod.CotangentLaplacian, "CotangentLaplacian" }
			};
		}
	}
}
