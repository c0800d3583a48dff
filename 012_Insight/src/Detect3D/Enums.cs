using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
namespace Detect3D
{
    /// <summary>
    /// The ItemsSource class supplies the PropertyGrid choices, so a new member may need adding
    /// there too.
    /// </summary>
    [ItemsSource(typeof(FireCoverageMethodItemsSource))]
    public enum FireCoverageMethod { Point, Box, VariableBox }
    /// <summary>
    /// Specify which system of reference to use whilst interpreting the four cardinal directions
    /// </summary>
    [ItemsSource(typeof(AzimuthSystemItemsSource))]
    public enum AzimuthSystem { CounterClockwiseFromX, ClockwiseFromY }
    /// <summary>
    /// Specify how to treat offsets - as relative to the zone, or as the absolute global coordinates
    /// </summary>
    public enum OffsetSystem { Zone, Global };
    /// <summary>
    /// With no ItemsSource here, the grid lists the raw member names.
    /// </summary>
    public enum VotingLogic { LoLo, LoHi, HiHi };
    [ItemsSource(typeof(ZoneTypeItemsSource))]
    public enum ZoneType { FireAndGas, Fire, Gas };
    internal enum ZoneLicenseType { Normal, Offline, Network };
    [ItemsSource(typeof(ZoneFilletingTypeItemsSource))]
    public enum ZoneFilletingType
    {
        /// <summary>
        /// Values are implicit from 0 upward (None = 0, YSidesOnly = 6), so inserting or reordering
        /// members shifts every later value.
        /// </summary>
        None,
        All,
        TopOnly,
        SidesOnly,
        TopAndSides,
        XSidesOnly,
        YSidesOnly
    }
    public enum CoverageResultsType { Overall, RiskGrade, Subzone };
    internal enum CoverageType { Fire, CombustibleGas, ToxicGas };
    public enum SubzoneType { Spatial, Equipment };
    /// <summary>
    /// NoLimit = 0, One = 1, Two = 2, so apart from NoLimit the integer equals the limit.
    /// </summary>
    [ItemsSource(typeof(GroupCoverageLimitItemsSource))]
    public enum GroupCoverageLimit { NoLimit, One, Two }
    [ItemsSource(typeof(DeviceColorSystemItemsSource))]
    public enum DeviceColorSystem { Default, Group }

}
