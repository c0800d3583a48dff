/*
 * Holds one monitor region's results in a legacy serialized form and converts them on load. The
 * constructor picks the old or new layout by whether the usesOldSerialization flag is present.
 * Both readers leave the region ID and the dispersion and custom values in holding fields instead
 * of resolving them. RestoreValues, given the simulation, turns those into DispersionData and
 * CustomData and decides whether the data is still up to date. GetObjectData always writes the new
 * layout.
 */
using Insight.CFD.PostProcessing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;

namespace Insight.CFD.PostProcessing
{
    [Serializable]
    [Obsolete("MonitorLineData is used only for converting old files that used it. The monitor SQL db has replaced it.")]
    // Justification for pragma: This is purposely retained for legacy serialization/deserialization
#pragma warning disable CS0618 // Type or member is obsolete
    internal class MonitorRegionData : MonitorData, ISerializable
#pragma warning restore CS0618 // Type or member is obsolete
    {
        internal MonitorRegion MonitorRegion { get; set; }

        internal double AirChanges { get; set; }
        internal double[] VolumeAverages { get; set; }
        internal List<Scalar> MonitoredScalars { get; set; }
        internal double[] DispersionData { get; set; }
        internal Dictionary<CustomGasCloud, double> CustomData { get; set; }

        #region Old Serialization Code

        /// <summary>
        /// These hold deserialized values until RestoreValues can match them against the simulation
        /// and project; RestoreValues sets them to null once used.
        /// </summary>
        internal List<double[]> storedValues; // For legacy serialization - will no longer be serialized directly
        internal List<Guid> storedCustomIDs; // For legacy serialization - will no longer be serialized directly
        internal List<double> storedCustomValues; // For legacy serialization - will no longer be serialized directly

        internal MonitorRegionData(SerializationInfo info, StreamingContext context)
        {
            bool usesOldSerialization = false;
            // Data written before this flag existed has no such entry, so GetValue throws and the
            // reflection-based old reader is chosen.
            try { usesOldSerialization = (bool)info.GetValue("usesOldSerialization", typeof(bool)); }
            catch (Exception) { usesOldSerialization = true; }

            if (usesOldSerialization)
            {
                DeserializeOldFormat(info);
            }
            else
            {
                DeserializeNewFormat(info);
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("IsUpToDate", IsUpToDate);
            info.AddValue("MonitorRegionID", MonitorRegion.ID);
            info.AddValue("IsTransient", IsTransient);

            // Always false here, so anything written by this method is read back by
            // DeserializeNewFormat.
            info.AddValue("usesOldSerialization", false);
            info.AddValue("AirChanges", AirChanges);
            info.AddValue("VolumeAverages", VolumeAverages);
            info.AddValue("MonitoredScalars", MonitoredScalars);
            info.AddValue("DispersionData", DispersionData != null ? DispersionData : null);
            // Custom data is stored as two parallel lists, the cloud IDs and their values, taken
            // from the same dictionary so that index i of one pairs with index i of the other.
            info.AddValue("CustomDataKeys", (CustomData != null) ? CustomData.Keys.Select(k => k.ID).ToList() : null);
            info.AddValue("CustomDataValues", (CustomData != null) ? CustomData.Values.ToList() : null);
        }

        private void DeserializeNewFormat(SerializationInfo info)
        {
            IsUpToDate = info.GetBoolean("IsUpToDate");
            // Only the region ID is read here; the MonitorRegion object itself is not restored by
            // this reader.
            storedID = (Guid)info.GetValue("MonitorRegionID", typeof(Guid));
            IsTransient = info.GetBoolean("IsTransient");
            AirChanges = info.GetDouble("AirChanges");
            VolumeAverages = (double[])info.GetValue("VolumeAverages", typeof(double[]));
            // Scalars are read only for non-transient data; a missing or unreadable entry leaves
            // the list null.
            if (!IsTransient)
            {
                try { MonitoredScalars = (List<Scalar>)info.GetValue("MonitoredScalars", typeof(List<Scalar>)); }
                catch (Exception) { MonitoredScalars = null; }
            }
            // The same DispersionData key is first tried as a list of arrays, one per fluid
            // component. It is read as a single array only if that attempt yields nothing.
            try { storedValues = (List<double[]>)info.GetValue("DispersionData", typeof(List<double[]>)); } // For legacy serialization - will no longer be serialized directly
            catch { }
            if (storedValues == null)
            {
                try { DispersionData = (double[])info.GetValue("DispersionData", typeof(double[])); }
                catch { }
            }
            try
            {
                // The IDs and values stay as raw lists here; RestoreValues matches them to the
                // project's custom gas clouds.
                storedCustomIDs = (List<Guid>)info.GetValue("CustomDataKeys", typeof(List<Guid>)); // For legacy serialization - will no longer be serialized directly
                storedCustomValues = (List<double>)info.GetValue("CustomDataValues", typeof(List<double>)); // For legacy serialization - will no longer be serialized directly
            }
            catch { }
        }

        /// <summary>
        /// Copies every entry onto the field of the same name by reflection. An entry named with a
        /// '+' refers to a base type field: for "A+b", IndexOf gives 1 and Substring(2, 1) gives
        /// "b", which is then looked up on BaseType. Entries with no matching field, and fields
        /// whose name contains DispersionData, are left unset.
        /// </summary>
        private void DeserializeOldFormat(SerializationInfo info)
        {
            // Backwards compatibility code for use when deserializing legacy files
            Type t = this.GetType();
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
            SerializationInfoEnumerator infoEnumerator = info.GetEnumerator();
            while (infoEnumerator.MoveNext())
            {
                SerializationEntry entry = infoEnumerator.Current;
                FieldInfo fieldInfo;
                string name = entry.Name;
                int location = 0;
                if (name.Contains("+"))
                {
                    location = name.IndexOf("+");
                    name = name.Substring(location + 1, name.Length - 1 - location);
                    fieldInfo = t.BaseType.GetField(name, flags);
                }
                else
                {
                    fieldInfo = t.GetField(name, flags);
                }

                if (fieldInfo != null)
                {
                    // Dispersion data is no longer restored from the legacy format
                    if (!fieldInfo.Name.Contains("DispersionData"))
                    {
                        fieldInfo.SetValue(this, entry.Value);
                    }
                }


            }
        }

        internal void RestoreValues(CFDSimulationWrapper wrapper)
        {
            // For an inflow simulation lacking a seven-value dispersion array, a zero-filled array
            // of seven is created.
            bool origDispersionDataExists = (DispersionData != null && DispersionData.Length == 7);
            if (!origDispersionDataExists && wrapper is InflowSimulation)
            {
                DispersionData = new double[7];
            }
            // Custom data is always rebuilt from scratch on each call.
            CustomData = new Dictionary<CustomGasCloud, double>();

            if (IsUpToDate && wrapper is InflowSimulation)
            {
                if (storedValues != null && storedValues.Count > 0)
                {
                    VariableCompositionFluidMixture v = wrapper.Settings.Fluid as VariableCompositionFluidMixture;
                    // A single stored set is used as it is. Several sets must match the fluid's
                    // components one to one; a count mismatch marks the data out of date.
                    if (storedValues.Count == 1)
                    {
                        DispersionData = storedValues[0];
                    }
                    else
                    {
                        List<Fluid> components = v.GetAllComponents();

                        // If there is more than one flammable fluid, take the LFL data set of the largest LFL value
                        if (storedValues.Count == components.Count)
                        {
                            // Picks the component with the largest LFL, and ties keep the earlier
                            // index because the test is strict. With LFL values 0.04, 0.05 and
                            // 0.05, the set at index 1 is used. If the largest is not positive,
                            // DispersionData keeps its earlier value.
                            float largestLFL = components[0].LFL.Value;
                            int largestLFLIndex = 0;
                            for (int i = 1; i < components.Count; i++)
                            {
                                if (components[i].LFL.Value > largestLFL)
                                {
                                    largestLFLIndex = i;
                                    largestLFL = components[i].LFL.Value;
                                }
                            }

                            if (largestLFL > 0)
                            {
                                DispersionData = storedValues[largestLFLIndex];
                            }
                        }
                        else
                        {
                            IsUpToDate = false;
                        }
                    }

                    storedValues = null;
                }
                else if (!origDispersionDataExists)
                {
                    // No stored sets and no original seven-value array leave nothing valid, so the
                    // data is marked out of date.
                    IsUpToDate = false;
                }
            }

            // Custom values are restored only when the stored ID count equals the project's cloud
            // count. Each ID is first checked against the cloud at the same index and otherwise
            // searched for by ID; IDs with no matching cloud are dropped.
            if (CFDProject.CurrentCFDProject.CustomGasClouds.Count > 0 && storedCustomIDs != null && storedCustomIDs.Count == CFDProject.CurrentCFDProject.CustomGasClouds.Count)
            {
                for (int i = 0; i < storedCustomIDs.Count; i++)
                {
                    CustomGasCloud customGGUnit = CFDProject.CurrentCFDProject.CustomGasClouds[i];
                    if (customGGUnit.ID != storedCustomIDs[i])
                    {
                        customGGUnit = CFDProject.CurrentCFDProject.CustomGasClouds.FirstOrDefault(c => c.ID == storedCustomIDs[i]);
                    }
                    if (customGGUnit != null)
                    {
                        CustomData.Add(customGGUnit, storedCustomValues[i]);
                    }
                }
                storedCustomIDs = null; storedCustomValues = null;
            }

            // A stored set shorter than seven values can arrive through the assignments above; it
            // marks the data out of date.
            if (IsUpToDate && wrapper is InflowSimulation && DispersionData.Length < 7)
            {
                IsUpToDate = false;
            }
        }

        #endregion Old Serialization Code
    }
}
