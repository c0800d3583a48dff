/*
 * Holds constant lookup tables, each a dictionary keyed by Products. They map every product to its
 * display name, folder, settings and license file names, file extension, help links, icon, colors
 * and update paths. Each table is a static field built once when the type is first used, and each
 * lists the same four keys. An indexer lookup with any key not listed throws KeyNotFoundException.
 * The fields are mutable static references, so code that assigns or edits one changes it for every
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Insight
{
    internal static class InsightProductSettings
    {
        /// <summary>
        /// Display names for each product, kept apart from the folder names below, which differ for
        /// two of the keys.
        /// </summary>
        internal static Dictionary<Products, string> ProductNames = new Dictionary<Products, string>()
        {
            { Products.Detect3D, "Detect3D" },
            { Products.Base, "Insight Base" },
            { Products.inFlux, "in:Flux" },
            { Products.ifxSolve, "ifx:Solve" },
        };

        /// <summary>
        /// Folder names per product. These are single path segments without separators, so callers
        /// combine them with a base directory.
        /// </summary>
        internal static Dictionary<Products, string> ProductFolders = new Dictionary<Products, string>()
        {
            { Products.Detect3D, "Detect3D" },
            { Products.Base, "INBase" },
            { Products.inFlux, "InFlux" },
            { Products.ifxSolve, "ifxSolve" },
        };

        /// <summary>
        /// Settings file names per product. One key uses the plain name and the others carry a
        /// product prefix.
        /// </summary>
        internal static Dictionary<Products, string> ProductAppSettingsFile = new Dictionary<Products, string>()
        {
            { Products.Detect3D, "appsettings.xml" },
            { Products.Base, "INBaseAppsettings.xml" },
            { Products.inFlux, "InFluxAppsettings.xml" },
            { Products.ifxSolve, "ifxSolveAppsettings.xml" },
        };

        /// <summary>
        /// Every entry is the same file name, so the key does not change the result.
        /// </summary>
        internal static Dictionary<Products, string> ProductLicenseFile = new Dictionary<Products, string>()
        {
            { Products.Detect3D, "licenses_user.xml" },
            { Products.Base, "licenses_user.xml" },
            { Products.inFlux, "licenses_user.xml" },
            { Products.ifxSolve, "licenses_user.xml" },
        };

        /// <summary>
        /// File extensions include the leading dot, in the form returned by Path.GetExtension, so
        /// they can be compared with it directly.
        /// </summary>
        internal static Dictionary<Products, string> ProductFileExtension = new Dictionary<Products, string>()
        {
            { Products.Detect3D, ".d3d" },
            { Products.Base, ".inb" },
            { Products.inFlux, ".ifx" },
            { Products.ifxSolve, ".ifxs" },
        };

        /// <summary>
        /// For three keys, the value is the ProductFileExtension entry without its leading dot.
        /// </summary>
        internal static Dictionary<Products, string> MachineLockedRegistryExtension = new Dictionary<Products, string>()
        {
            { Products.Detect3D, "" },
            { Products.Base, "inb" },
            { Products.inFlux, "ifx" },
            { Products.ifxSolve, "ifxs" },
        };

        /// <summary>
        /// Two keys map to null, so callers must check for null before opening or using the Uri.
        /// </summary>
        internal static Dictionary<Products, Uri> DocumentationURL = new Dictionary<Products, Uri>()
        {
            { Products.Detect3D, new Uri(@"https://help.example/detect3D_user_guide.html") },
            { Products.Base, null },
            { Products.inFlux, new Uri(@"https://help.example/influx_user_guide.html") },
            { Products.ifxSolve, null },
        };

        /// <summary>
        /// As with DocumentationURL, the same two keys map to null here.
        /// </summary>
        internal static Dictionary<Products, Uri> TutorialURL = new Dictionary<Products, Uri>()
        {
            { Products.Detect3D, new Uri(@"https://help.example/Detect3D/Tutorials/Detect3D_Tutorials.htm") },
            { Products.Base, null },
            { Products.inFlux, new Uri(@"https://help.example/inFlux/Tutorials/inFlux_Tutorials.htm") },
            { Products.ifxSolve, null},
        };

        /// <summary>
        /// Resource paths in the WPF pack form /assembly;component/path. They are plain strings,
        /// resolved into icons by whatever code loads them.
        /// </summary>
        internal static Dictionary<Products, string> Icon = new Dictionary<Products, string>()
        {
            { Products.Detect3D, @"/Insight;component/Detect3D/UserInterface/Icons/Detect3DMark.ico" },
            { Products.Base, @"/Insight;component/Common/UserInterface/Icons/InsightMark.ico" },
            { Products.inFlux, @"/Insight;component/Common/UserInterface/Icons/inFluxMark.ico" },
            { Products.ifxSolve, @"/Insight;component/Common/UserInterface/Icons/ifxSolve_Mark.ico" },
        };

        /// <summary>
        /// All four entries are the same opaque color; FromArgb with three arguments sets alpha to
        /// 255.
        /// </summary>
        internal static Dictionary<Products, System.Drawing.Color> DefaultBottomColor = new Dictionary<Products, System.Drawing.Color>()
        {
            { Products.Detect3D, System.Drawing.Color.FromArgb(71, 99, 123) },
            { Products.Base, System.Drawing.Color.FromArgb(71, 99, 123) },
            { Products.inFlux, System.Drawing.Color.FromArgb(71, 99, 123) },
            { Products.ifxSolve, System.Drawing.Color.FromArgb(71, 99, 123) },
        };

        /// <summary>
        /// One key gets WhiteSmoke and the other three get Black.
        /// </summary>
        internal static Dictionary<Products, System.Drawing.Color> DefaultTopColor = new Dictionary<Products, System.Drawing.Color>()
        {
            { Products.Detect3D, System.Drawing.Color.WhiteSmoke },
            { Products.Base, System.Drawing.Color.Black },
            { Products.inFlux,  System.Drawing.Color.Black },
            { Products.ifxSolve,  System.Drawing.Color.Black },
        };

        /// <summary>
        /// The two FromArgb entries are fully opaque, like the named colors.
        /// </summary>
        internal static Dictionary<Products, System.Drawing.Color> UIAccentColor = new Dictionary<Products, System.Drawing.Color>()
        {
            { Products.Detect3D, System.Drawing.Color.Chartreuse },
            { Products.Base, System.Drawing.Color.DeepSkyBlue },
            { Products.inFlux, System.Drawing.Color.FromArgb(114, 207, 235) },
            { Products.ifxSolve, System.Drawing.Color.FromArgb(201, 107, 119) },
        };

        internal static Dictionary<Products, string> BlobPath = new Dictionary<Products, string>()
        {
            { Products.Detect3D, "detect3d-build/Detect3D_setup64_" },
            { Products.Base, "base-does-not-update"},
            { Products.inFlux, "influx-build/influx_setup64_" },
            { Products.ifxSolve, "ifxsolve-build/ifxSolve_setup64_" },
        };

        internal static Dictionary<Products, string> BlobPathReleaseNotes = new Dictionary<Products, string>()
        {
            { Products.Detect3D, "release-notes" },
            { Products.Base, "base-no-release-nodes"},
            { Products.inFlux, "release-notes-influx" },
            { Products.ifxSolve, "release-notes-ifxsolve" },
            
        };

        /// <summary>
        /// Integer codes per product: Base maps to 0 and the other keys to distinct nonzero values.
        /// </summary>
        internal static Dictionary<Products, int> WebProductNumbers = new Dictionary<Products, int>()
        {
            { Products.Detect3D, 1 },
            { Products.Base, 0 },
            { Products.inFlux, 2 },
            { Products.ifxSolve, 4 },
        };

    }
}
