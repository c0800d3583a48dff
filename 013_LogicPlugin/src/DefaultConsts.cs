namespace LogicPlugin
{
    /// <summary>
    /// Default constants shared across the plugin.
    /// </summary>
    public static class DefaultConsts
    {
        /// <summary>
        /// Separator used to define the path to the document with the ProjectFolder tables.   
        /// </summary>
        public const char c_SectionSplitter = '\\';
    }
}
