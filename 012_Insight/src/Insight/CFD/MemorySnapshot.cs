/*
 * Records one reading of memory use together with how many ventilation and dispersion simulations
 * are awake. The private constructor takes the reading, so instances come only from Take, which
 * can force a full garbage collection first to leave unreachable objects out of the numbers. The
 * counts stay zero when no project is open.
 */
using System;
using System.Linq;

namespace Insight.CFD
{
    /// <summary>
    /// Represents a snapshot of the memory profile of the application at one point in time
    /// </summary>
    internal class MemorySnapshot
    {
        internal int NumVentilation { get; set; }

        internal int NumDispersion { get; set; }

        internal Int64 MemoryUsage { get; set; }

        internal Int64 HeapedMemoryUsage { get; set; }

        internal DateTime TimeStamp { get; set; }

        internal string MachineName { get; set; }

        private MemorySnapshot()
        {
            if (CFDProject.CurrentCFDProject != null)
            {
                NumVentilation = CFDProject.CurrentCFDProject.VentilationSimulations.Count(w => w.IsAwake);
                NumDispersion = CFDProject.CurrentCFDProject.InflowSimulations.Count(w => w.IsAwake);
            }

            // The setup object's statistics are refreshed before they are read, so the values
            // belong to this snapshot.
            InsightAppSetup.Singleton.UpdatePerformanceStats();

            MemoryUsage = (long)InsightAppSetup.Singleton.MemoryUsage;
            HeapedMemoryUsage = (long)InsightAppSetup.Singleton.HeapedMemoryUsage;
            // The time is stored in UTC.
            TimeStamp = DateTime.UtcNow;
            MachineName = Environment.MachineName;
        }

        public static MemorySnapshot Take(bool collectGC = true)
        {
            if (collectGC)
            {
                GC.Collect();
                // Waiting for finalizers after the collection lets objects that have just been
                // finalized free their memory before it is measured.
                GC.WaitForPendingFinalizers();
            }
            return new MemorySnapshot();
        }

        public override string ToString()
        {
            return MemoryUsage + " Mb, " + NumVentilation + " ventilation, " + NumDispersion + " dispersion";
        }
    }
}
