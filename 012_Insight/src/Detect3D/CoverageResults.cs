/*
 * Holds a zone's detection coverage percentages for one, two, and three or more devices, each
 * limited to 0–100 by Utilities.Limit. The share with no coverage is not stored; it is 100 minus
 * OneOrMore, rounded to the app's configured decimal places. The indexer maps levels 0–3 to these
 * values, so Round, Reset and Copy loop over levels 1..MaxLevel and leave level 0 derived. Setters
 * raise PropertyChanged for binding, and a change to OneOrMore also notifies Zero. A companion
 * struct stores a coverage type with up to three parameters and fills in the third after
 * deserialization.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Controls;
using System.Windows.Forms;
using Insight;
using Newtonsoft.Json;
using Insight.Common;
using Insight.Common.Interfaces;

namespace Detect3D
{
    [Serializable]
    internal struct CoverageReference : IDeserializationCallback
    {
        internal CoverageType Type;
        internal double Value;
        internal double Value2;
        internal double Value3;

        internal CoverageReference(CoverageType type, double value, double value2, double value3 = 0.0)
        {
            Type = type;
            Value = value;
            Value2 = value2;
            Value3 = value3;
        }

        /// <summary>
        /// Runs after binary deserialization. A gas reference whose Value3 is 0.0 takes Value
        /// instead; for example, ToxicGas with Value 5 and Value3 0 ends with Value3 5. Other types
        /// keep 0.
        /// </summary>
        public void OnDeserialization(object sender) {

            if (Value3 == 0.0) {

                if (Type == CoverageType.CombustibleGas
                   || Type == CoverageType.ToxicGas) {
                    Value3 = Value;
                }
            }
        }

        /// <summary>
        /// A type not matched by the checks below falls back to the struct's default ToString.
        /// </summary>
        public override string ToString()
        {
            if (Type == CoverageType.Fire) {
                return "Fire: " + Value + " multiplier";
            }
            if (Type == CoverageType.CombustibleGas) {
                return "Combustible: " + Value + " meter, " + Value2 + " %LFL cloud";
            }
            if (Type == CoverageType.ToxicGas) {
                return "Toxic: " + Value + " meter, " + Value2 + " ppm cloud";
            }
            if (Type == CoverageType.ToxicGas) {
                return "Acoustic: " + Value;
            }
            return base.ToString();
        }
    }

    [Serializable]
    public class CoverageResults : INotifyPropertyChanged
    {
        /// <summary>
        /// Not serialized, so a deserialized instance has a null zone, and Name and
        /// AssociatedZoneName return dashes until the zone is set again.
        /// </summary>
        [NonSerialized]
        Insight.Common.Interfaces.IUpToDate associatedZone;
        double oneOrMore;
        double twoOrMore;
        double threeOrMore;
        CoverageResultsType type;
        /// <summary>
        /// Level 0 is no coverage and level 3 is three or more, so MaxLevel is 3.
        /// </summary>
        internal const int Levels = 4;
        internal const int MaxLevel = Levels - 1;

        /// <summary>
        /// Overall rows show the base zone's name, while risk-grade and subzone rows are indented
        /// by three spaces. A null zone or any other type gives " - ".
        /// </summary>
        public string Name {
            get {

                if (AssociatedZone != null) {

                    if (Type == CoverageResultsType.Overall) {
                        return (AssociatedZone as CommonZone).BaseZone.Name;
                    } else if (Type == CoverageResultsType.RiskGrade) {
                        return "   " + AssociatedRiskGrade.Name;
                    } else if (Type == CoverageResultsType.Subzone) {
                        SubZone subzone = AssociatedZone as SubZone;
                        return "   " + subzone.Name;
                    } else {
                        return " - ";
                    }
                }

                return " - ";
            }
        }

        public IUpToDate AssociatedZone
        {
            get
            {
                return associatedZone;
            }
            set
            {
                associatedZone = value;
            }
        }

        public string AssociatedZoneName {

            get {

                if (AssociatedZone is CommonZone) {
                    return (AssociatedZone as CommonZone).Name;
                } else if (AssociatedZone is SubZone) {
                    return (AssociatedZone as SubZone).Name;
                }

                return "-";
            }
        }

        public RiskGrade AssociatedRiskGrade { get; set; }

        /// <summary>
        /// Computed on each read; for example, OneOrMore 87.456 with 2 decimal places gives 12.54.
        /// </summary>
        public double Zero {
            get {
                return Math.Round(100 - OneOrMore, Detect3DAppSetup.Singleton.CoverageDecimalPlaces);
            }
        }

        public double OneOrMore {

            get {
                return oneOrMore;
            }

            // Zero is notified as well, because its value is derived from this one.
            set {
                oneOrMore = Utilities.Limit(value, 0, 100);
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(OneOrMore));
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(Zero));
            }
        }

        public double TwoOrMore {
            get {
                return twoOrMore;
            }
            set {
                twoOrMore = Utilities.Limit(value, 0, 100);
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(TwoOrMore));
            }
        }

        public double ThreeOrMore {
            get {
                return threeOrMore;
            }
            set {
                threeOrMore = Utilities.Limit(value, 0, 100);
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(ThreeOrMore));
            }
        }

        public CoverageResultsType Type {
            get {
                return type;
            }
            set {
                type = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(Type));
            }
        }

        /// <summary>
        /// Level 0 can only be read, since a write to it falls through every branch. Reads outside
        /// 0–3 return 0, and writes outside 1–3 are ignored.
        /// </summary>
        public double this[int n] {

            get {
                if (n == 0) {
                    return Zero;
                } else if (n == 1) {
                    return OneOrMore;
                } else if (n == 2) {
                    return TwoOrMore;
                } else if (n == 3) {
                    return ThreeOrMore;
                }

                return 0;
            }

            set {
                if (n == 1) {
                    OneOrMore = value;
                } else if (n == 2) {
                    TwoOrMore = value;
                } else if (n == 3) {
                    ThreeOrMore = value;
                }
            }
        }

        /// <summary>
        /// One count per level, replaced by a new zeroed array in Reset.
        /// </summary>
        internal int[] Counter = new int [Levels];

        /// <summary>
        /// The field target keeps subscribers out of serialization, so handlers must be attached
        /// again after deserialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        internal CoverageResults()
        {
        }

        /// <summary>
        /// Assigns through the properties, so the same 0–100 limit applies.
        /// </summary>
        internal CoverageResults(double oneOrMore, double twoOrMore)
        {
            OneOrMore = oneOrMore;
            TwoOrMore = twoOrMore;
        }

        internal CoverageResults(IUpToDate zone, CoverageResultsType type)
        {
            AssociatedZone = zone;
            Type = type;
        }

        internal CoverageResults(IUpToDate zone, CoverageResultsType type, RiskGrade grade)
        {
            AssociatedZone = zone;
            Type = type;
            AssociatedRiskGrade = grade;
        }

        /// <summary>
        /// Starts at 1 because level 0 is derived from OneOrMore and has no setter.
        /// </summary>
        internal void Round()
        {
            for (int i = 1; i < Levels; i++) {
                this[i] = Math.Round(this[i], Detect3DAppSetup.Singleton.CoverageDecimalPlaces);
            }
        }

        internal void Round(int dp)
        {
            for (int i = 1; i < Levels; i++) {
                this[i] = Math.Round(this[i], dp);
            }
        }

        /// <summary>
        /// Zeroing levels 1–3 makes Zero read 100. Counter is replaced rather than cleared, so any
        /// earlier reference to the old array keeps its counts.
        /// </summary>
        internal void Reset()
        {
            for (int i = 1; i < Levels; i++) {
                this[i] = 0;
            }

            Counter = new int[Levels];
        }

        /// <summary>
        /// Copies levels 1–3 plus the zone and grade, but not Type or Counter.
        /// </summary>
        internal void Copy(CoverageResults another)
        {
            for (int i = 1; i < Levels; i++) {
                this[i] = another[i];
            }

            AssociatedZone = another.AssociatedZone;
            AssociatedRiskGrade = another.AssociatedRiskGrade;
        }

        /// <summary>
        /// Uses the percentages of the zone's risk grade, taken from the base zone for a
        /// CommonZone. With no recognised zone it uses 90% single and 0% double coverage, and
        /// ThreeOrMore is never changed.
        /// </summary>
        internal void SetCoverageToPerformanceStandard() {

            if (AssociatedZone is CommonZone) {
                OneOrMore = (AssociatedZone as CommonZone).BaseZone.RiskGrade.OneOrMore;
                TwoOrMore = (AssociatedZone as CommonZone).BaseZone.RiskGrade.TwoOrMore;
            } else if (AssociatedZone is SubZone) {
                OneOrMore = (AssociatedZone as SubZone).RiskGrade.OneOrMore;
                TwoOrMore = (AssociatedZone as SubZone).RiskGrade.TwoOrMore;
            } else {
                OneOrMore = 90;
                TwoOrMore = 0;
            }
        }
    }
}
