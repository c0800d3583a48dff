namespace RecognizeInterface.Properties
{
    /// <summary>Images of the recognition tree (Resources.resx).</summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("RecognizeInterface.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap Check
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Check"); }
        }
    }
}
