/*
 * Holds one monitor point's sampled values per post-processing variable and moves them through
 * custom serialization. The deserialization constructor reads the point's ID and a bare list of
 * numbers into holding fields. RestoreValues must then be called with the variable list to rebuild
 * the keyed dictionary.
 */
using devDept.Eyeshot;
using Insight.Octrees;
using Insight.CFD.PostProcessing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Insight.Common;
using System.Windows;
using Insight.UserInterface;
using System.Windows.Threading;
using devDept.Eyeshot.Entities;
using System.Runtime.CompilerServices;
using Point = System.Windows.Point;
using System.Data.SQLite;

namespace Insight.CFD.PostProcessing
{ 
    [Serializable]
    [Obsolete("MonitorLineData is used only for converting old files that used it. The monitor SQL db has replaced it.")]
    class MonitorPointData : MonitorData, ISerializable
    {
        internal MonitorPoint MonitorPoint { get; set; }
        /// <summary>
        /// Keyed by variable; written out as its values only, so the keys must be supplied again
        /// through RestoreValues.
        /// </summary>
        internal Dictionary<PostVariable, double> Values { get; set; }
        /// <summary>
        /// Values read from the stream, held until RestoreValues pairs them with variables and then
        /// set back to null.
        /// </summary>
        internal List<double> storedValues;

        
        internal MonitorPointData()
        {

        }

        /// <summary>
        /// Defaults are set first so that any entry absent from the stream leaves a known value;
        /// entries are matched by name, and unknown names are ignored.
        /// </summary>
        internal MonitorPointData(SerializationInfo info, StreamingContext context)
        {
            IsUpToDate = false;
            this.MonitorPoint = null;
            storedID = Guid.Empty;
            storedValues = null;

            SerializationInfoEnumerator enumerator = info.GetEnumerator();

            while (enumerator.MoveNext())
            {
                SerializationEntry entry = enumerator.Current;
                switch (entry.Name)
                {
                    case "MonitorPoint":
                        // Entry name that only older streams carry; GetObjectData writes the ID
                        // under "MonitorPointID" instead.
                        this.MonitorPoint = (MonitorPoint)entry.Value;
                        break;
                    case "MonitorPointID":
                        storedID = (Guid)entry.Value;
                        break;
                    case "IsUpToDate":
                        IsUpToDate = (bool)entry.Value;
                        break;
                    case "IsTransient":
                        IsTransient = (bool)entry.Value;
                        break;
                    case "ValueValues":
                        storedValues = (List<double>)entry.Value;
                        break;
                }
            }
        }


        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("IsUpToDate", IsUpToDate);
            info.AddValue("MonitorPointID", MonitorPoint.ID);
            info.AddValue("IsTransient", IsTransient);
            // Only the values are saved, in the dictionary's enumeration order; a null dictionary
            // is written as null.
            info.AddValue("ValueValues", Values == null ? null : Values.Values.ToList());
        }

        /// <summary>
        /// Pairs values by position, so variables must be in the order the values were written. For
        /// example, two stored values and three variables fail the count check and only mark the
        /// data stale. storedValues is cleared either way, so a second call finds null and also
        /// marks the data stale.
        /// </summary>
        internal void RestoreValues(List<PostVariable> variables)
        {
            if (storedValues != null && variables.Count == storedValues.Count)
            {
                Values = new Dictionary<PostVariable, double>(variables.Count);
                for (int iterValues = 0; iterValues < variables.Count; iterValues++)
                {
                    Values.Add(variables[iterValues], storedValues[iterValues]);
                }
            }
            else 
            {
                IsUpToDate = false;
            }
            storedValues = null;
        }
    }

}
