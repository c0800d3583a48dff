namespace Insight.Export
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;

    /// <summary>
    /// Stores information regarding file types which can be selected in the ExportFilePicker
    /// </summary>
    internal class ExportFileInfo
    {
        #region Internal Properties

        /// <summary>
        /// Gets the type of ExportFile.
        /// </summary>
        /// <value>The type.</value>
        internal ExportFileTypes Type { get; set; }

        /// <summary>
        /// Gets the Name of the ExportFIle.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets the filter which should be used to open a SaveFileDialog when 
        /// exporting the referenced filepaths.
        /// </summary>
        /// <value>The filter.</value>
        internal string Filter { get; set; }

        /// <summary>
        /// Gets the extension associated with this file path.
        /// </summary>
        /// <value>The extension.</value>
        internal string Extension { get; set; }

        #endregion Internal Properties

        #region Internal Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportFileInfo" /> class.
        /// </summary>
        /// <param name="type">The type of file.</param>
        /// <param name="extension">The file extension for this type.</param>
        /// <param name="name">The name.</param>
        /// <param name="filter">The filter.</param>
        internal ExportFileInfo(ExportFileTypes type, string extension, string name, string filter = "")
        {
            Type = type;
            Extension = extension;
            Name = name;

            // An empty filter argument means none was supplied, so one is built from the name and
            // extension. Any other value is used exactly as given.
            if (filter == string.Empty)
            {
                // For example, name "PNG" and extension ".png" give "PNG (*.png)|*.png", the
                // description|pattern pair a SaveFileDialog expects.
                Filter = name + " (*" + extension + ")|*" + extension;
            }
            else
            {
                Filter = filter;
            }
        }

        #endregion Internal Constructors

        #region Internal Methods

        /// <summary>
        /// Returns the combined filter string which can be passed to a SaveFileDialog.
        /// </summary>
        /// <param name="types">The types of file filters to combine.</param>
        /// <returns></returns>
        internal static string CombinedFilterString(List<ExportFileTypes> types)
        {
            // Each type's filter is appended with a trailing bar, so two types give "A|a|B|b|"
            // before trimming. An empty list gives an empty string. A type with no entry in
            // ExportInfoDict throws KeyNotFoundException.
            string combined = "";
            foreach (var t in types)
            {
                combined = combined + ExportInfoDict[t].Filter + "|";
            }
            // TrimEnd removes every trailing bar, not just the one added by the last pass of the
            // loop.
            return combined.TrimEnd(new char[] { '|' });
        }

        /// <summary>
        /// Compares the given path's extension given the type.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        internal static bool CompareExtension(string path, ExportFileTypes type)
        {
            // Path.GetExtension keeps the leading dot, which matches how extensions are stored
            // here. The comparison is ordinal and case-sensitive, so ".PNG" does not match ".png".
            return Path.GetExtension(path) == ExportInfoDict[type].Extension;
        }

        #region Public Fields

        /// <summary>
        /// Initializes a dictionary that converts ExportFileTypes into ExportFileInfo
        /// </summary>
        internal static Dictionary<ExportFileTypes, ExportFileInfo> ExportInfoDict = new Dictionary<ExportFileTypes, ExportFileInfo>
        {
            { ExportFileTypes.PNG, new ExportFileInfo(ExportFileTypes.PNG, ".png", "PNG") },
            { ExportFileTypes.CSV, new ExportFileInfo(ExportFileTypes.CSV, ".csv", "CSV (Comma Delimited)") },
            { ExportFileTypes.PDF, new ExportFileInfo(ExportFileTypes.PDF, ".pdf", "PDF Document") },
            { ExportFileTypes.Excel, new ExportFileInfo(ExportFileTypes.Excel, ".xlsx", "Excel Document") },
            { ExportFileTypes.Word, new ExportFileInfo(ExportFileTypes.Word, ".docx", "Word Document") },
            { ExportFileTypes.XML, new ExportFileInfo(ExportFileTypes.XML, ".xml", "XML Document") },
            { ExportFileTypes.D3DPerformanceStandard, new ExportFileInfo(ExportFileTypes.D3DPerformanceStandard, ".d3dps", "Detect3D Performance Standard") },
            { ExportFileTypes.STLA, new ExportFileInfo(ExportFileTypes.STLA, ".stl", "STL File (ASCII)") },
            { ExportFileTypes.STLB, new ExportFileInfo(ExportFileTypes.STLB, ".stl", "STL File (Binary)") },
            { ExportFileTypes.DWG, new ExportFileInfo(ExportFileTypes.DWG, ".dwg", "AutoCAD DWG File") },
            { ExportFileTypes.d3d, new ExportFileInfo(ExportFileTypes.d3d, ".d3d", "Detect3D Project") },
            { ExportFileTypes.ifx, new ExportFileInfo(ExportFileTypes.ifx, ".ifx", "in:Flux Project") },
        };

        #endregion Public Fields

        #endregion Internal Methods
    }
}
