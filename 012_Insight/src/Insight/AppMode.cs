/*
 * Fixed set of application modes held as static instances, each pairing a number with a display
 * description. The protected constructor limits new modes to this class and its subclasses.
 */
namespace Insight
{
    class AppMode
    {
        /// <summary>
        /// Private, so code outside reads only Description.
        /// </summary>
        int Value { get; set; }
        internal string Description { get;  set; }

        protected AppMode(int value, string description)
        {
            this.Value = value;
            this.Description = description;
        }

        internal static readonly AppMode FullFunctionality = new AppMode(0, "Full Functionality");
        internal static readonly AppMode Demo = new AppMode(1, "Demo");
        internal static readonly AppMode Marketing = new AppMode(2, "Marketing");
        internal static readonly AppMode Viewing = new AppMode(3, "Viewing");
        /// <summary>
        /// The numbers are not contiguous: 4 is not used by any mode here.
        /// </summary>
        internal static readonly AppMode ZoneLicensing = new AppMode(5, "Zone Licensing");
    }
}
