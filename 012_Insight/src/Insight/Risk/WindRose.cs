/*
 * Models a wind rose as a list of compass sectors, each with a direction probability and its own
 * list of wind-speed bins, plus site settings (ambient temperature, surface roughness, reference
 * height, calm probability and a global offset). The constructor splits the circle into equal
 * sectors with equal probability, then either makes every sector share one speed-bin list or gives
 * each its own deep copy. Property setters raise PropertyChanged, and NotifyChanged also raises
 * IsValid and ValuesChanged. Custom XML serialization writes the settings as attributes with
 * nested WindProbability and SpeedProbability elements, and ReadXml rebuilds sectors in document
 * order. A separate class lists RiskDataType choices for a property grid.
 */
using Insight.Common;
using Insight.Common.Units;
using Insight.Export;
using Insight.Maths;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Insight.Risk
{
    /// <summary>
    /// Each list entry is one compass sector. The settings are held in fields beside the list, so
    /// the XML methods below must write and read them explicitly.
    /// </summary>
    [Serializable]
    public class WindRose : List<WindProbability>, IXmlSerializable, System.ComponentModel.INotifyPropertyChanged
    {
        Temperature ambientTemperature = new Temperature(283.15, TemperatureUnit.centigrade, 2);
        LengthPoint surfaceRoughness = new LengthPoint(0.01);
        LengthPoint referenceHeight = new LengthPoint(10);
        WindSpeedProbability calmProbability = new WindSpeedProbability(0, 1, 0);
        double globalOffset = 0;

        /// <summary>
        /// Sectors are assumed to be equal width: 8 sectors give 45 degrees each. An empty rose
        /// reports the full 360 instead of dividing by zero.
        /// </summary>
        public double ArcWidth
        { get { return Count > 0 ? 360d / Count : 360; } }

        /// <summary>
        /// Valid only when every sector and the calm entry are valid and the sector probabilities
        /// sum to 1 within 0.001. The calm value is not part of that sum. An empty rose passes All
        /// but sums to 0, so it is invalid.
        /// </summary>
        public bool IsValid
        { get { return (this.All(wp => wp.IsValid) && CalmProbability.IsValid ? Math.Abs(1 - this.Sum(wp => wp.Value)) < 0.001 : false); } }

        #region Properties        
        /// <summary>
        /// These three setters raise only their own name. They do not go through NotifyChanged, so
        /// they fire neither IsValid nor ValuesChanged.
        /// </summary>
        public Temperature AmbientTemperature { get { return ambientTemperature; } set { ambientTemperature = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "AmbientTemperature"); } }

        public LengthPoint SurfaceRoughness { get { return surfaceRoughness; } set { surfaceRoughness = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "SurfaceRoughness"); } }

        public LengthPoint ReferenceHeight { get { return referenceHeight; } set { referenceHeight = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "ReferenceHeight"); } }

        /// <summary>
        /// Goes through NotifyChanged because the calm entry's validity feeds IsValid.
        /// </summary>
        public WindSpeedProbability CalmProbability
        {
            get { return calmProbability; }
            set
            {
                calmProbability = value;
                NotifyChanged("CalmProbability");
            }
        }

        public double GlobalOffset
        {
            get { return globalOffset; }
            set
            {
                globalOffset = value;
                NotifyChanged("GlobalOffset");
            }
        }
        #endregion

        /// <summary>
        /// Delegates to a four-sector rose with linked speed bins.
        /// </summary>
        internal WindRose() : this(4) { }

        /// <summary>
        /// Creates size+1 bin edges, and only the first size of them become sector angles. With
        /// size 4, each sector gets probability 0.25. size must be at least 1, because the linking
        /// step reads the first sector.
        /// </summary>
        internal WindRose(int size = 4, bool linkWindSpeeds = true)
        {
            // determine compass angles and non-zero wind speeds based on bins
            double probability = 1d / size;
            double[] compassAngleBins = Utilities.linspace(0, 360, size + 1, true);

            // add wind probability
            for (int i = 0; i < size; i++)
                Add(new WindProbability(Math.Round(compassAngleBins[i], 2), probability));

            // check if they should be linked
            LinkWindSpeedProbabilities(linkWindSpeeds);
        }

        /// <summary>
        /// Linking assigns the focused sector's list object to every other sector, so an edit to a
        /// bin appears in all sectors. Unlinking gives each other sector its own deep copy, so
        /// later edits diverge. Defaults to the first sector and needs a non-empty rose. ToList
        /// takes a snapshot before the assignments are made.
        /// </summary>
        internal void LinkWindSpeedProbabilities(bool link, WindProbability focusedProbability = null)
        {
            if (focusedProbability == null) focusedProbability = this[0];

            // link wind speed probabilities
            if (link)
                this.Where(wp => wp != focusedProbability).ToList().ForEach(wp => wp.WindSpeedProbability = focusedProbability.WindSpeedProbability);

            else // deep clone
                this.Where(wp => wp != focusedProbability).ToList().ForEach(wp => wp.WindSpeedProbability = Utilities.DeepClone(focusedProbability.WindSpeedProbability));
        }

        /// <summary>
        /// Copies only the bin edges (MinSpeed and MaxSpeed) from the focused sector and keeps each
        /// sector's own bin probabilities. Example: if the focused sector has 3 bins, a sector with
        /// 5 keeps its first 3 with new edges and loses the last 2, while a sector with 1 gains 2
        /// new bins.
        /// </summary>
        internal void LinkWindSpeeds(WindProbability focusedProbability = null)
        {
            if (focusedProbability == null) focusedProbability = this[0];

            // link wind speed probabilities
            int windSpeedCount = focusedProbability.WindSpeedProbability.Count;

            foreach (WindProbability wp in this.Where(w => w != focusedProbability))
            {
                for (int i = 0; i < windSpeedCount; i++)
                {
                    if (wp.WindSpeedProbability.Count <= i) wp.WindSpeedProbability.Add(new WindSpeedProbability());
                    wp.WindSpeedProbability[i].MinSpeed = focusedProbability.WindSpeedProbability[i].MinSpeed;
                    wp.WindSpeedProbability[i].MaxSpeed = focusedProbability.WindSpeedProbability[i].MaxSpeed;
                }

                // remove if too many
                if (wp.WindSpeedProbability.Count > windSpeedCount) wp.WindSpeedProbability.RemoveRange(windSpeedCount, wp.WindSpeedProbability.Count - windSpeedCount);
                // Raised on each sector so that bindings to its bin list refresh after the
                // in-place edits.
                wp.NotifyChanged("WindSpeedProbability");
            }
        }

        /// <summary>
        /// Compares every sector against the first one by bin count and by SameAs on each bin, not
        /// by reference. Shared lists and matching separate copies both count as linked. Needs at
        /// least one sector.
        /// </summary>
        internal bool AreWindSpeedsLinked()
        {
            WindProbability baseProbability = this[0];
            int windSpeedCount = baseProbability.WindSpeedProbability.Count;

            foreach (WindProbability wp in this.Where(w => w != baseProbability))
            {
                if (wp.WindSpeedProbability.Count != windSpeedCount) return false;

                for (int i = 0; i < windSpeedCount; i++)
                {
                    if (!wp.WindSpeedProbability[i].SameAs(baseProbability.WindSpeedProbability[i])) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// An empty or blank path from the dialog is treated as a cancel, and nothing is written.
        /// </summary>
        internal void Export()
        {
            string path = Insight.Export.Export.ExportDialog(ExportFileTypes.XML);
            if (!string.IsNullOrWhiteSpace(path)) Insight.Export.Export.XmlSerialize(path, this, false);
        }

        /// <summary>
        /// The deserializer builds the rose and then fills it through ReadXml below.
        /// </summary>
        internal static WindRose Import()
        {
            return Insight.Export.Export.XMLDeserialize<WindRose>(false);
        }

        #region Notify Calls
        /// <summary>
        /// Any change may affect validity, so IsValid is raised after the named property, and then
        /// ValuesChanged for listeners that only need to know something changed.
        /// </summary>
        internal void NotifyChanged(string property)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, property);

            // isvalid changes as a whole
            NotifyPropertyChanged.Raise(PropertyChanged, this, "IsValid");

            NotifyChanged();
        }

        internal void NotifyChanged()
        {
            ValuesChanged?.Invoke(this, null);
        }
        #endregion

        /// <summary>
        /// The backing fields are excluded from serialization, so subscribers are not carried along
        /// with a serialized rose.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [field: NonSerialized]
        public event EventHandler ValuesChanged;

        #region XML Serialize

        public XmlSchema GetSchema()
        { return null; }

        /// <summary>
        /// The list is emptied first, which drops the sectors the default constructor created. Root
        /// attributes are read before the reader moves on. After that, every following node is
        /// scanned: a WindProbability element starts a sector with a fresh speed list, so sectors
        /// are not shared after import. A SpeedProbability element is added to the most recently
        /// started sector. Any failure is reported through IssueError rather than thrown, so a
        /// partly filled rose can remain.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            try
            {
                // empty the experiment
                if (Count > 0) RemoveRange(0, Count);

                // properties
                AmbientTemperature = new Temperature(XmlConvert.ToDouble(reader.GetAttribute("AmbientTemperature")), Units.TemperatureUnitTypes.First(kvp => kvp.Value == reader.GetAttribute("TemperatureUnit")).Key, 2);
                SurfaceRoughness = new LengthPoint(XmlConvert.ToDouble(reader.GetAttribute("SurfaceRoughness")));
                ReferenceHeight = new LengthPoint(XmlConvert.ToDouble(reader.GetAttribute("ReferenceHeight")));
                // The calm value is stored as a bin with bounds 0 and 1 that carries the read
                // probability.
                CalmProbability = new WindSpeedProbability(0, 1, XmlConvert.ToDouble(reader.GetAttribute("CalmProbability")));
                GlobalOffset = XmlConvert.ToDouble(reader.GetAttribute("GlobalOffset"));

                // elements
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "WindProbability")
                    {
                        Add(new WindProbability(XmlConvert.ToDouble(reader.GetAttribute("CompassAngle")), XmlConvert.ToDouble(reader.GetAttribute("DirectionProbability"))));
                        this.Last().WindSpeedProbability = new List<WindSpeedProbability>();
                    }
                    else if (reader.NodeType == XmlNodeType.Element && reader.Name == "SpeedProbability")
                    {
                        Speed minSpeed = new Speed(XmlConvert.ToDouble(reader.GetAttribute("MinSpeedValue")), Units.VelocityUnitTypes.First(kvp => kvp.Value == reader.GetAttribute("MinSpeedUnit")).Key, 2);
                        Speed maxSpeed;

                        // WriteXml writes the literal text Infinity for an unbounded top bin, so
                        // that text is matched here and turned back into positive infinity.
                        if(reader.GetAttribute("MaxSpeedValue") == "Infinity")
                        {
                            maxSpeed = new Speed(double.PositiveInfinity, Units.VelocityUnitTypes.First(kvp => kvp.Value == reader.GetAttribute("MaxSpeedUnit")).Key, 2);
                        }
                        else
                        {
                            maxSpeed = new Speed(XmlConvert.ToDouble(reader.GetAttribute("MaxSpeedValue")), Units.VelocityUnitTypes.First(kvp => kvp.Value == reader.GetAttribute("MaxSpeedUnit")).Key, 2);
                        }

                        Speed refSpeed = new Speed(XmlConvert.ToDouble(reader.GetAttribute("RefSpeedValue")), Units.VelocityUnitTypes.First(kvp => kvp.Value == reader.GetAttribute("RefSpeedUnit")).Key, 2);
                        double probability = XmlConvert.ToDouble(reader.GetAttribute("Probability"));

                        this.Last().WindSpeedProbability.Add(new WindSpeedProbability(minSpeed, maxSpeed, probability));
                        // ReferenceSpeed is not a constructor argument, so it is set on the bin
                        // just added.
                        this.Last().WindSpeedProbability.Last().ReferenceSpeed = refSpeed;
                    }
                }
            }
            catch (Exception er)
            {
                InsightApp.IssueError(er, "Import Error");
            }
        }

        /// <summary>
        /// Attribute and element names must match those ReadXml looks for. Units are written as
        /// their Units table text, which ReadXml maps back to the unit key.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // properties
            writer.WriteAttributeString("AmbientTemperature", XmlConvert.ToString(AmbientTemperature.Value));
            writer.WriteAttributeString("TemperatureUnit", Units.TemperatureUnitTypes[AmbientTemperature.Unit].ToString());
            writer.WriteAttributeString("SurfaceRoughness", XmlConvert.ToString(SurfaceRoughness.Value));
            writer.WriteAttributeString("ReferenceHeight", XmlConvert.ToString(ReferenceHeight.Value));
            writer.WriteAttributeString("CalmProbability", XmlConvert.ToString(CalmProbability.Value));
            writer.WriteAttributeString("GlobalOffset", XmlConvert.ToString(GlobalOffset));

            // experiment results (write only changing values)
            writer.WriteStartElement("WindProbabilities");
            for (int i = 0; i < Count; i++)
            {
                writer.WriteStartElement("WindProbability");
                writer.WriteAttributeString("CompassAngle", XmlConvert.ToString(this[i].CompassAngle));
                writer.WriteAttributeString("DirectionProbability", XmlConvert.ToString(this[i].Value));

                for(int j = 0; j < this[i].WindSpeedProbability.Count; j++)
                {
                    writer.WriteStartElement("SpeedProbability");
                    writer.WriteAttributeString("Probability", XmlConvert.ToString(this[i].WindSpeedProbability[j].Value));
                    writer.WriteAttributeString("MinSpeedValue", XmlConvert.ToString(this[i].WindSpeedProbability[j].MinSpeed.Value));
                    writer.WriteAttributeString("MinSpeedUnit", Units.VelocityUnitTypes[this[i].WindSpeedProbability[j].MinSpeed.Unit].ToString());

                    // Any infinite maximum, positive or negative, is written as Infinity, and
                    // ReadXml restores it as positive infinity.
                    if(double.IsInfinity(this[i].WindSpeedProbability[j].MaxSpeed.Value))
                    {
                        writer.WriteAttributeString("MaxSpeedValue", "Infinity");
                    }
                    else
                    {
                        writer.WriteAttributeString("MaxSpeedValue", XmlConvert.ToString(this[i].WindSpeedProbability[j].MaxSpeed.Value));
                    }

                    writer.WriteAttributeString("MaxSpeedUnit", Units.VelocityUnitTypes[this[i].WindSpeedProbability[j].MaxSpeed.Unit].ToString());
                    writer.WriteAttributeString("RefSpeedValue", XmlConvert.ToString(this[i].WindSpeedProbability[j].ReferenceSpeed.Value));
                    writer.WriteAttributeString("RefSpeedUnit", Units.VelocityUnitTypes[this[i].WindSpeedProbability[j].ReferenceSpeed.Unit].ToString());
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion
    }

    /// <summary>
    /// Supplies the four RiskDataType values, with display names and in this order, as the choices
    /// a property grid offers.
    /// </summary>
    public class RiskDataTypeItemsSource : Xceed.Wpf.Toolkit.PropertyGrid.Attributes.IItemsSource
    {
        public Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection GetValues()
        {
            var items = new Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection();
            items.Add(RiskDataType.Scenario, "Scenario");
            items.Add(RiskDataType.Frequency, "Frequency");
            items.Add(RiskDataType.Risk, "Risk");
            items.Add(RiskDataType.Probability, "Probability");
            return items;
        }
    }
}
