/*
 * Carries the choices for a save: whether to reset the project, whether to open a new one, and a
 * target path.
 */
using System.IO;

namespace Insight.Common
{
    internal class SaveOptions
    {
        internal bool ResetProject { get; set; } = false;

        internal bool OpenNewProject { get; set; } = false;

        internal string Path { get; set; } = "";

        internal static string OpenPath { get; set; }

        internal SaveOptions(bool resetProject, bool openNewProject, string path = "")
        {
            this.ResetProject = resetProject;
            this.OpenNewProject = openNewProject;
            this.Path = path;
            // Every construction overwrites the static OpenPath, so it holds the path of the most
            // recently created SaveOptions.
            SaveOptions.OpenPath = path;
        }
    }
}
