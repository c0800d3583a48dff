/*
 * Represents one wind speed band, from MinSpeed inclusive to MaxSpeed exclusive, with its
 * probability and the reference speed at which it is simulated. Changing either bound resets the
 * reference speed to the band's midpoint, and changing MinSpeed also makes each wind-rose
 * direction holding this band re-coordinate its ranges, which rewrites neighbouring maxima.
 * Outside construction, bound and value changes notify the wind rose and recompute all project
 * risk.
 */
namespace Insight.Risk
{
    using Common.Units;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows;
    using CFD;
    using Common;

    [Serializable]
    public class WindSpeedProbability : Probability, INotifyPropertyChanged, IDeserializationCallback
    {
        /// <summary>
        /// Equal defaults make a new band invalid until its bounds are set, since IsValid needs
        /// MaxSpeed above MinSpeed.
        /// </summary>
        private Speed minSpeed = new Speed(1);
        private Speed maxSpeed = new Speed(1);
        private Speed referenceSpeed = new Speed(1);

        public override double Value
        {
            get { return probabilityValue; }
            set
            {
                probabilityValue = value.Limit(0, 1);
                NotifyChanged("Value");
                NotifyChanged("PercentValue");
                // Unlike WindProbability.Value, this checks for a missing current project before
                // notifying.
                if (CFD.CFDProject.CurrentCFDProject != null && !inConstructor)
                {
                    CFD.CFDProject.CurrentCFDProject.UpdateAllRisk(true);
                    if (CFD.CFDProject.CurrentCFDProject.WindRose != null)
                        CFD.CFDProject.CurrentCFDProject.WindRose.NotifyChanged();
                }
            }
        }

        /// <summary>
        /// The minimum speed of the wind for this band of wind speed probability.
        /// </summary>
        public Speed MinSpeed
        {
            get { return minSpeed; }
            set
            {
                minSpeed = value;
                PropertyChanged.Raise(this, "MinSpeed");
                PropertyChanged.Raise(this, "IsValid");

                SetDefaultReferenceSpeed();

                if (CFDProject.CurrentCFDProject != null)
                {
                    // This re-coordination runs even while inConstructor is set; only the
                    // notification and risk update below are held back.
                    if (CFDProject.CurrentCFDProject.WindRose != null)
                        CFDProject.CurrentCFDProject.WindRose.Where(wp => wp.WindSpeedProbability.Contains(this))
                            .ToList().ForEach(wp => wp.CoordinateWindSpeedRanges(true));
                    if (!inConstructor)
                    {
                        if (CFDProject.CurrentCFDProject.WindRose != null)
                            CFDProject.CurrentCFDProject.WindRose.NotifyChanged();
                        CFDProject.CurrentCFDProject.UpdateAllRisk(true);
                    }
                }
            }
        }

        /// <summary>
        /// The maximum speed of the wind for this band of wind speed probability.
        /// </summary>
        public Speed MaxSpeed
        {
            get { return maxSpeed; }
            set
            {
                maxSpeed = value;
                PropertyChanged.Raise(this, "MaxSpeed");
                PropertyChanged.Raise(this, "IsValid");

                SetDefaultReferenceSpeed();

                if (CFDProject.CurrentCFDProject != null && !inConstructor)
                {
                    if (CFDProject.CurrentCFDProject.WindRose != null)
                        CFDProject.CurrentCFDProject.WindRose.NotifyChanged();
                    CFDProject.CurrentCFDProject.UpdateAllRisk(true);
                }
            }
        }

        /// <summary>
        /// The reference speed at which the wind for the simulation is run.
        /// </summary>
        public Speed ReferenceSpeed
        {
            get { return referenceSpeed; }
            set
            {
                referenceSpeed = value;
                PropertyChanged.Raise(this, "ReferenceSpeed");
            }
        }

        public override bool IsValid
        {
            get
            {
                return base.IsValid && MinSpeed != null && MaxSpeed != null && ReferenceSpeed != null
                    && MaxSpeed.Value > MinSpeed.Value && ReferenceSpeedInRange();
            }
        }

        public WindSpeedProbability() { }

        public WindSpeedProbability(double min, double max, double probability)
            : this(new Speed(min), new Speed(max), probability) { }

        public WindSpeedProbability(Speed min, Speed max, double probability) : base(probability)
        {
            inConstructor = true;
            // MinSpeed is set first, so the reference speed is briefly the midpoint of the new
            // minimum and the default maximum of 1; for a 5 to 10 band it goes 3 then 7.5.
            MinSpeed = new Speed(min);
            MaxSpeed = new Speed(max);
            inConstructor = false;
        }

        internal bool ContainsSpeed(Speed speed)
        {
            // Half-open range: a speed of exactly 5 belongs to the 5-10 band, not to 1-5; invalid
            // bands and null speeds contain nothing.
            return IsValid && speed != null && speed.Value >= MinSpeed.Value && speed.Value < MaxSpeed.Value;
        }

        internal void SetDefaultReferenceSpeed()
        {
            // Midpoint for a finite band, e.g. 10 and 15 give 12.5; an open-ended band uses the
            // MinSpeed object itself.
            ReferenceSpeed = MaxSpeed.Value != double.PositiveInfinity ?
                new Speed(0.5 * (MinSpeed.Value + MaxSpeed.Value), MinSpeed.Unit, 2) : MinSpeed;
        }

        internal bool ReferenceSpeedInRange()
        {
            // Unlike ContainsSpeed, both ends are inclusive here.
            return ReferenceSpeed != null && MinSpeed != null && MaxSpeed != null
                && ReferenceSpeed.Value <= MaxSpeed.Value && ReferenceSpeed.Value >= MinSpeed.Value;
        }

        public override string ToString()
        {
            return base.ToString();
        }

        internal static List<WindSpeedProbability> Standard()
        {
            // Four equal bands from 1 upwards summing to one, so a direction using them passes
            // WindSpeedProbabilityDistributionIsValid only when calm probability is below 1e-3.
            return new List<WindSpeedProbability>
            {
                new WindSpeedProbability(1, 5, 0.25),
                new WindSpeedProbability(5, 10, 0.25),
                new WindSpeedProbability(10, 15, 0.25),
                new WindSpeedProbability(15, double.PositiveInfinity, 0.25)
            };
        }

        public void OnDeserialization(object sender)
        {
            // Stored objects without a reference speed get the midpoint default after loading.
            if (ReferenceSpeed == null)
                SetDefaultReferenceSpeed();
        }

        internal bool SameAs(WindSpeedProbability other)
        {
            // Exact floating-point equality on all four values; other must not be null.
            return MinSpeed.Value == other.MinSpeed.Value && MaxSpeed.Value == other.MaxSpeed.Value &&
                ReferenceSpeed.Value == other.ReferenceSpeed.Value && Value == other.Value;
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
