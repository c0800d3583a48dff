/*
 * Holds the probability of wind from one compass direction together with its speed bands, which
 * start as the four standard bands. Setting Value clamps it to 0..1 and, outside construction,
 * notifies the wind rose and recomputes all project risk. ContainsAngle and
 * GetWindSpeedProbability look up a direction and a speed band, while CoordinateWindSpeedRanges
 * and NormalizeWindSpeedProbabilities keep the bands contiguous and summing, with the calm
 * probability, to one.
 */
namespace Insight.Risk
{
    using Common;
    using CFD;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;

    [Serializable]
    public class WindProbability : Probability, INotifyPropertyChanged, IDeserializationCallback
    {
        /// <summary>
        /// Field initializers do not run on deserialization, so this holds the stored value;
        /// OnDeserialization treats false as a signal to rebuild CompassAngle from Direction.
        /// </summary>
        private bool isNew = true;
        private List<WindSpeedProbability> windSpeedProbability = Insight.Risk.WindSpeedProbability.Standard();

        public override double Value
        {
            get { return probabilityValue; }
            set
            {
                probabilityValue = value.Limit(0, 1);
                NotifyChanged("Value");
                NotifyChanged("PercentValue");
                if (!inConstructor)
                {
                    if (CFD.CFDProject.CurrentCFDProject.WindRose != null)
                        CFD.CFDProject.CurrentCFDProject.WindRose.NotifyChanged();
                    CFD.CFDProject.CurrentCFDProject.UpdateAllRisk(true);
                }
            }
        }

        /// <summary>
        /// The wind direction, e.g., North, South, East, West, etc.
        /// </summary>
        internal CFD.WindDirection Direction { get; set; }

        /// <summary>
        /// The wind direction as a string, e.g., 'N', 'SSW', etc.
        /// </summary>
        public string DirectionString { get { return CFD.CFDUtilities.GetWindName(CompassAngle); } }

        /// <summary>
        /// The angle of the wind from magnetic north in a radial coordinate system.
        /// </summary>
        public double Angle { get { return CFD.CFDUtilities.FromCompassToWindDirection(CompassAngle); } }

        /// <summary>
        /// The angle of the wind, in compass degrees, with magnetic north at 0.
        /// </summary>
        public double CompassAngle { get; set; }

        /// <summary>
        /// The wind speed probabilities associated with this wind angle and the bands of speed used
        /// to separate the range of speeds into multiple simulations .
        /// </summary>
        public List<WindSpeedProbability> WindSpeedProbability
        {
            get { return windSpeedProbability; }
            set
            {
                windSpeedProbability = value;
                PropertyChanged.Raise(this, "WindSpeedProbability");
                PropertyChanged.Raise(this, "WindSpeedProbabilityDistributionIsValid");
            }
        }

        /// <summary>
        /// Bands plus calm must sum to one within 1e-3: bands 0.2, 0.3, 0.4 with calm 0.1 pass,
        /// while calm 0.15 leaves an error of 0.05 and fails.
        /// </summary>
        public bool WindSpeedProbabilityDistributionIsValid
        {
            get
            {
                if (WindSpeedProbability.All(wp => wp.IsValid))
                    return Math.Abs(1 - WindSpeedProbability.Sum(wp => wp.Value) - CFDProject.CurrentCFDProject.WindRose.CalmProbability.Value) < 1e-3;
                return false;
            }
        }
        
        public WindProbability() { }

        public WindProbability(double compassAngle, double probability) : base(probability)
        {
            CompassAngle = compassAngle;
        }

        internal bool ContainsAngle(double compassWindDirection)
        {
            // Both angles are measured round the circle and the bounds are inclusive; with an arc
            // width of 22.5 and CompassAngle 350, a direction of 358 is 8 degrees away and
            // matches, while 5 is 15 away and does not. A direction exactly half an arc from two
            // neighbours matches both.
            compassWindDirection = compassWindDirection.LimitAngleToPositiveSingleCycle();
            var windDirectionWidth = CFDProject.CurrentCFDProject.WindRose.ArcWidth;
            double antiClockwiseAngle = compassWindDirection - CompassAngle;
            if (antiClockwiseAngle < 0)
                antiClockwiseAngle += 360;
            double clockwiseAngle = 360 - antiClockwiseAngle;
            return antiClockwiseAngle <= 0.5 * windDirectionWidth || clockwiseAngle <= 0.5 * windDirectionWidth;
        }

        internal WindSpeedProbability GetWindSpeedProbability(Common.Units.Speed windSpeed)
        {
            // Bands are half-open, so the first band whose range holds the speed wins; otherwise
            // the calm band is tried, and null means no band fits.
            var wind = WindSpeedProbability.FirstOrDefault(wp => wp.ContainsSpeed(windSpeed));
            if (wind == null)
            {
                if (CFDProject.CurrentCFDProject.WindRose.CalmProbability.ContainsSpeed(windSpeed))
                    return CFDProject.CurrentCFDProject.WindRose.CalmProbability;
                return null;
            }
            return wind;
        }

        internal void CoordinateWindSpeedRanges(bool sort = true)
        {
            if (WindSpeedProbability != null)
            {
                // Ordering works on a copy, so the stored list keeps its order unless sort is set.
                // Each band's maximum becomes the next band's minimum, e.g. minima 1, 5, 10 give
                // ranges 1-5, 5-10 and 10-infinity; every MaxSpeed assignment also resets that
                // band's reference speed to its midpoint.
                var wsp = WindSpeedProbability.OrderBy(x => x.MinSpeed.Value).ToList();
                for (int i = 0; i < wsp.Count - 1; i++)
                {
                    wsp[i].MaxSpeed = new Common.Units.Speed(wsp[i + 1].MinSpeed);
                }
                wsp.Last().MaxSpeed = new Common.Units.Speed(double.PositiveInfinity);

                if (sort)
                    SortWindSpeeds();
            }
        }

        internal void SortWindSpeeds()
        {
            if (WindSpeedProbability != null)
            {
                WindSpeedProbability.Sort((x, y) => x.MinSpeed.Value.CompareTo(y.MinSpeed.Value));
                NotifyChanged("WindSpeedProbability");
            }
        }

        internal void NormalizeWindSpeedProbabilities()
        {
            // Bands comparing below zero are zeroed, then all are scaled so their sum is one minus
            // calm: bands of 0.2 each summing 0.8 with calm 0.1 give alpha 1.125 and 0.225 each.
            // An all-zero sum is left untouched. Each Value assignment triggers a project-wide
            // risk update.
            WindSpeedProbability.Where(wp => wp < 0).ToList().ForEach(wp => wp.Value = 0);

            var sum = WindSpeedProbability.Sum(wp => wp.Value);
            if (sum == 0)
                return;
            var alpha = (1 - CFDProject.CurrentCFDProject.WindRose.CalmProbability.Value) / sum;
            if (alpha != 1)
                WindSpeedProbability.ForEach(wp => wp.Value *= alpha);

            // Any band whose reference speed lies outside its range gets the default reference
            // speed.
            WindSpeedProbability.Where(wp => !wp.ReferenceSpeedInRange()).ToList().ForEach(wp => wp.SetDefaultReferenceSpeed());
            
            NotifyChanged("WindSpeedProbability");
            NotifyChanged("WindSpeedProbabilityDistributionIsValid");
        }

        internal override void NotifyChanged(string propertyName)
        {
            // Besides the named property, IsValid is always raised, and a wind rose containing
            // this entry is told its own IsValid may have changed.
            PropertyChanged.Raise(this, propertyName);
            PropertyChanged.Raise(this, "IsValid");
            // If the WindProbability is in the WindRose, let the WindRose know it has changed.
            if (CFDProject.CurrentCFDProject != null && CFDProject.CurrentCFDProject.WindRose.Contains(this))
                CFDProject.CurrentCFDProject.WindRose.NotifyChanged("IsValid");
        }

        public void OnDeserialization(object sender)
        {
            if (!isNew)
            {
                CompassAngle = CFD.CFDUtilities.FromWindToCompassDirection(CFD.CFDUtilities.WindDirectionAngles[Direction]);
                isNew = true;
            }
        }

        public override string ToString()
        {
            return base.ToString();
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
