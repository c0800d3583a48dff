using System;
using System.Collections.Generic;
using System.IO;

namespace LogicPlugin
{
    /// <summary>
    /// Used to process a single DWG file in it's own subdirectory (deletes the subdirectory on finalization)
    /// </summary>
    /// <example>
    /// A typical use case consits of:
    /// <list type="number">
    ///   <item>Create an instance of <see cref="RecognizeContext"/> passing the original DWG as constructor</item>
    ///   <item>Use the <see cref="DWGFile"/> to get access to the DWG file that is being recognized</item>
    ///   <item>Call <see cref="ScanDirectory"/> to fill <see cref="XPSFiles"/> with the names of XPS files that have been generated</item>
    /// </list>
    /// </example>
    internal sealed class RecognizeContext
    {
        /// <summary>
        /// All three paths are set only once the copy has succeeded, so a failing constructor
        /// leaves them unset.
        /// </summary>
        readonly string original;
        readonly string tmpDir;
        readonly string dwgCopy;

        /// <summary>
        /// Get the full path to the temporary subdirectory where the DWG file resides
        /// </summary>
        public string TmpDir { get { return tmpDir; } }

        /// <summary>
        /// Get the full path to the DWG file that will be processed
        /// </summary>
        public string DWGFile { get { return dwgCopy; } }

        /// <summary>
        /// Get the full path to the original DWG file
        /// </summary>
        public string Original { get { return original; } }

        private List<string> xpsFiles = new List<string>();
        /// <summary>
        /// Get collection of names of XPS files that have been created
        /// </summary>
        /// <remarks>
        /// Must be filled using <see cref="ScanDirectory"/> prior to actual usage
        /// </remarks>
        public List<string> XPSFiles { get { return xpsFiles; } }

        /// <summary>
        /// Create a recognition context based on the specified DWG file
        /// </summary>
        /// <param name="dwgFile">Full path to the original DWG that will be copied to the temporary directory and subsequently processed</param>
        /// <remarks>
        /// <para>
        /// Upon creation this object will create it's own subdirectory in the temporary directory with a random name.
        /// </para>
        /// <para>
        /// Upon destruction the directory mentioned above will be also destroyed, no natter if it's empty or not.
        /// </para>
        /// </remarks>
        /// <seealso cref="ScanDirectory"/>
        /// <seealso cref="Original"/>
        /// <seealso cref="DWGFile"/>
        public RecognizeContext(string dwgFile)
        {
            // Only an existing file with a ".dwg" extension in any letter case is accepted;
            // anything else throws ArgumentException.
            if (string.IsNullOrWhiteSpace(dwgFile) || !File.Exists(dwgFile) || Path.GetExtension(dwgFile).ToLowerInvariant() != ".dwg")
                throw new ArgumentException("Invalid DWG file specified");

            string tmpDir = Path.Combine(Path.GetTempPath(), "SAPR-Alpha", "pluginTMP", Path.GetRandomFileName());
            // Make sure no existing files or directories have the same name
            while (File.Exists(tmpDir) || Directory.Exists(tmpDir))
                tmpDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            // Creates "SAPR-Alpha\pluginTMP" under the temp path as well if they are missing.
            Directory.CreateDirectory(tmpDir);   // create temporary directory

            // Copy the target DWG into the temp dir
            string dwg = Path.Combine(tmpDir, Path.GetFileName(dwgFile));
            // Throws if the copy fails; the directory created above is then left in place.
            File.Copy(dwgFile, dwg);

            this.original = dwgFile;
            this.tmpDir = tmpDir;
            this.dwgCopy = dwg;
        }

        /// <summary>
        /// Free all resources and delete the temporary directory
        /// </summary>
        /// <remarks>
        /// <para>
        /// Normally a call to destructor isn't needed, but it theoretically can be used.
        /// </para>
        /// </remarks>
        ~RecognizeContext()
        {
            // The finalizer runs on the GC thread at an unknown time; IO and access errors here are
            // caught and ignored.
            if (!string.IsNullOrWhiteSpace(tmpDir))
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(tmpDir)) recursiveDelete(tmpDir);
                }
                catch (System.IO.DirectoryNotFoundException) { /* OK, directory has already been deleted */ }
                catch (System.IO.IOException) { /* File is locked, leave the directory in place */ }
                catch (System.UnauthorizedAccessException) { /* No permission, leave the directory in place */ }
            }
        }

        /// <summary>
        /// Recursively delete the contents of the specified directory and the directory itself
        /// </summary>
        /// <param name="path">Path of the directory to delete</param>
        private void recursiveDelete(string path)
        {
            // Read-only files must lose that flag first, since File.Delete throws on them.
            foreach (string fileName in Directory.GetFiles(path))
            {
                FileAttributes attr = File.GetAttributes(fileName);
                if (attr.HasFlag(FileAttributes.ReadOnly))
                    File.SetAttributes(fileName, attr & ~FileAttributes.ReadOnly);
                File.Delete(fileName);
            }
            foreach (string dirName in Directory.GetDirectories(path))
                recursiveDelete(dirName);
            // Directory.Delete without recursion needs the directory to be empty, so files and
            // subdirectories are removed first.
            Directory.Delete(path);
        }

        /// <summary>
        /// Scan the temporary directory and fill the <see cref="XPSFiles"/> with appropriate values
        /// </summary>
        /// <seealso cref="XPSFiles"/>
        public void ScanDirectory()
        {
            // Rebuilds the list from scratch, so calling it again does not add duplicates. Only
            // the top level of tmpDir is searched; the extension check ignores case, so "A.XPS" is
            // included.
            xpsFiles.Clear();
            foreach (string file in Directory.EnumerateFiles(tmpDir))
                if (Path.GetExtension(file).ToLowerInvariant() == ".xps")
                    xpsFiles.Add(file);
        }
    }
}
