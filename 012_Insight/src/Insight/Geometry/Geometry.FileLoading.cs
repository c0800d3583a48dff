using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using devDept.Eyeshot.Entities;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Maths;
using Insight.Octrees;
using Insight.ViewModels;
using Insight.UserInterface;
using devDept.Geometry;

namespace Insight.Geometry
{
	public partial class Geometry
	{
        /// <summary>
		/// Asynchronous loading of multiple geometries.
		/// </summary>
		/// <param name="paths">the files to load</param>
		/// <param name="is2D">whether the files are read as 2D data</param>
		/// <param name="xform">optional transformation applied to the loaded geometry</param>
        internal static void LoadGeometryFromFiles(string[] paths, bool is2D = false, Transformation xform = null)
        {
            int totalFiles = paths.Length;
            List<GeometryFileReader> readers = new List<GeometryFileReader>(totalFiles);

            // A single file goes through LoadGeometryFromFile instead of a chain.
            if (totalFiles == 1)      // short cut
            {
                LoadGeometryFromFile(paths[0], is2D, xform);
                return;
            }

            //Create reader chain so they can wait on one another to flush the viewport
            for (int i = 0; i < totalFiles; i++)
            {
                // Arguments mark the first and last reader and give its 1-based position and the
                // total count. Each reader is linked to the next.
                readers.Add(new GeometryFileReader(paths[i], true, i == 0, i == totalFiles - 1, i + 1, totalFiles));
                if (i > 0)
                    readers[i - 1].Next = readers[i];
                readers[i].Is2D = is2D;
            }
            if (xform != null)
            {
                readers.ForEach((r) => r.Transformation = xform);
            }
            // Zoom-to-fit only when the project had no geometry before loading, and only once the
            // last reader finishes.
            readers[totalFiles - 1].ZoomFitWhenFinished = Project.Current.Geometry.Count == 0;
            // Only the first reader is started; the rest run through Next.
            readers[0].ReadFile();       // kicks the chain off
        }

        /// <summary>
        /// Loads the geometry into a new thread from a specific file.
        /// </summary>
        internal static GeometryFileReader LoadGeometryFromFile(string path)
        {
            return LoadGeometryFromFile(path, false, null);
        }

        /// <summary>
		/// Loads the geometry into a new thread from a specific file.
		/// </summary>
		internal static GeometryFileReader LoadGeometryFromFile(string path, Transformation xform = null)
        {
            return LoadGeometryFromFile(path, false, xform);
        }

        /// <summary>
		/// Loads the geometry into a new thread from a specific file.
		/// </summary>
		internal static GeometryFileReader LoadGeometryFromFile(string path, bool is2D = false, Transformation xform = null)
        {
            //Important: All readers must be explicitly built to control visibility and ordering for the viewport
            GeometryFileReader reader = new GeometryFileReader(path, false, false, false, 0, 0)
            {
                Is2D = is2D,
                ZoomFitWhenFinished = Project.Current.Geometry.Count == 0,
                Transformation = xform
            };

            // The false and 0 arguments mark a standalone reader that is not part of a chain.
            reader.ReadFile();

            return reader;
        }
	}
}
