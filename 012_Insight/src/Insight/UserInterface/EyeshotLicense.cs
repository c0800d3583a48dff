namespace Insight.UserInterface
{
    /// <summary>
    /// The licence string the 3-D viewport unlocks with. The product's key is not part of the
    /// repository, so it is empty: the viewport runs unlicensed.
    /// </summary>
    internal static class EyeshotLicense
    {
        internal const string LicenseString = "";
    }
}
