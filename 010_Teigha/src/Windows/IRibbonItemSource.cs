namespace Teigha.Windows
{
    /// <summary>
	/// Enables you to identify a RibbonItem or RibbonItem subclass that provides a Ribbon item collection. 
	/// </summary>
	public interface IRibbonItemSource
	{
		/// <summary>
		/// Gets the RibbonItem collection.
		/// </summary>
		RibbonItemCollection Items { get; }
	}
}
