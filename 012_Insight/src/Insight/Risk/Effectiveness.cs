/*
 * Holds three totals over a set of detected CFD simulations: how many there are, and the summed
 * scenario frequency and summed risk of those that are inflow simulations. Setting any total
 * raises a change notification. The constructor fills all three through GetEffectiveness. GetValue
 * and DistanceFrom pick one total by RiskDataType to compare two instances, and the * operator
 * scales all three at once. DistanceTo is a standalone helper that measures how far alarm and
 * control values fall short of their targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Insight.Common;

namespace Insight.Risk
{
    [Serializable]
    public class Effectiveness : INotifyPropertyChanged
    {
        double scenario;
        double frequency;
        double risk;
        public double Scenario { get { return scenario; } set { scenario = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Scenario"); } }
        public double Frequency { get { return frequency; } set { frequency = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Frequency"); } }
        public double Risk { get { return risk; } set { risk = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Risk"); } }

        internal Effectiveness() { }

        internal Effectiveness(RiskAnalysis analysis, List<Insight.CFD.CFDSimulationWrapper> detectedSimulations)
        {
                Scenario = GetEffectiveness(detectedSimulations, RiskDataType.Scenario);
                Frequency = GetEffectiveness(detectedSimulations, RiskDataType.Frequency);
                Risk = GetEffectiveness(detectedSimulations, RiskDataType.Risk);
        }

        /// <summary>
        /// Any RiskDataType other than the three handled yields 0, so DistanceFrom on such a type
        /// always gives 0.
        /// </summary>
        internal double GetValue(RiskDataType type)
        {
            switch (type)
            {
                case RiskDataType.Scenario: return Scenario;
                case RiskDataType.Frequency: return Frequency;
                case RiskDataType.Risk: return Risk;
                default: return 0;
            }
        }
        internal static double GetEffectiveness(List<Insight.CFD.CFDSimulationWrapper> simulations, RiskDataType type)
        {
            switch (type)
            {
                // Scenario counts every simulation, including non-inflow ones that the Frequency
                // and Risk sums skip.
                case RiskDataType.Scenario: return simulations.Count;
                // The Where filter keeps only InflowSimulation instances, so the cast inside Sum
                // is never null; an empty list sums to 0.
                case RiskDataType.Frequency: return simulations.Where(w => w as Insight.CFD.InflowSimulation is Insight.CFD.InflowSimulation).Sum(w => (w as Insight.CFD.InflowSimulation).ScenarioFrequency.Value);
                case RiskDataType.Risk: return simulations.Where(w => w as Insight.CFD.InflowSimulation is Insight.CFD.InflowSimulation).Sum(w => (w as Insight.CFD.InflowSimulation).Risk.Value);
                default: return 0;
            }
        }
        internal double DistanceFrom(Effectiveness target, RiskDataType type)
        {
            // Signed result, positive when this instance exceeds the target: Risk 5 against a
            // target of 3 gives 2.
            return GetValue(type) - target.GetValue(type);
        }
        internal static double DistanceTo(double targetAlarm, double targetControl, double currentAlarm, double currentControl)
        {
            // Only shortfalls count, because a current value above its target clamps to 0. For
            // targets (4,3) and current values (1,5), the deltas are 3 and 0, giving a distance of
            // 3.
            var deltaAlarm = Math.Max(targetAlarm - currentAlarm, 0);
            var deltaControl = Math.Max(targetControl - currentControl, 0);
            return Math.Sqrt(deltaAlarm.Squared() + deltaControl.Squared());
        }
        public static Effectiveness operator *(double d, Effectiveness e)
        {
            return new Effectiveness { Scenario = d * e.Scenario, Frequency = d * e.Frequency, Risk = d * e.Risk };
        }

        /// <summary>
        /// Keeps event subscribers out of binary serialization of this [Serializable] type.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
