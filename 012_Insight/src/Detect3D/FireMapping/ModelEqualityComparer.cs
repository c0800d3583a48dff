/*
 * Compares flame detector models by value instead of by reference, for Distinct and Contains
 * calls. Equals checks name fields and coverage fields, EqualsPropertiesOnly checks only the
 * coverage fields, and both compare the limiter through CompareLimiters.
 */
using System.Collections.Generic;

namespace Detect3D.FireMapping
{
    /// <summary>
    /// Model IDs are never compared, so two models with different IDs but identical fields count as
    /// equal.
    /// </summary>
    class ModelEqualityComparer : IEqualityComparer<FlameDetectorModel>
    {
        public bool Equals(FlameDetectorModel m1, FlameDetectorModel m2)
        {
            if (m1.Manufacturer == m2.Manufacturer  &&
                m1.Model == m2.Model                &&
                m1.Description == m2.Description    &&
                m1.MaxRange == m2.MaxRange          &&
                m1.EdgeEfficiency == m2.EdgeEfficiency &&
                m1.UpAngle == m2.UpAngle            &&
                m1.DownAngle == m2.DownAngle        &&
                m1.HorizAngle == m2.HorizAngle      &&
                m1.UpFullAngle == m2.UpFullAngle    &&
                m1.DownFullAngle == m2.DownFullAngle&&
                m1.HorizFullAngle == m2.HorizFullAngle &&
                CompareLimiters(m1, m2)             &&
                m1.EdgeBlending == m2.EdgeBlending)
                    return true;

            return false;
        }

        /// <summary>
        /// Used where only the name text may differ, so a model renamed in a database is not
        /// reported as a conflict.
        /// </summary>
        public bool EqualsPropertiesOnly(FlameDetectorModel m1, FlameDetectorModel m2)
        {
            //Removes comparison of manufacturer/model name/description
            if (m1.MaxRange == m2.MaxRange &&
                m1.EdgeEfficiency == m2.EdgeEfficiency &&
                m1.UpAngle == m2.UpAngle &&
                m1.DownAngle == m2.DownAngle &&
                m1.HorizAngle == m2.HorizAngle &&
                m1.UpFullAngle == m2.UpFullAngle &&
                m1.DownFullAngle == m2.DownFullAngle &&
                m1.HorizFullAngle == m2.HorizFullAngle &&
                CompareLimiters(m1, m2) &&
                m1.EdgeBlending == m2.EdgeBlending)
                    return true;

            return false;
        }

        internal bool CompareLimiters(FlameDetectorModel m1, FlameDetectorModel m2)
        {
            // When neither model uses a limiter, the limiter angles are ignored, so leftover angle
            // values on disabled limiters do not make models unequal.
            if (!m1.UsesLimiter && !m2.UsesLimiter)
                return true;

            if (m1.UsesLimiter != m2.UsesLimiter)
                return false;

            return  m1.LimiterElevationAngle == m2.LimiterElevationAngle &&
                    m1.LimiterRayAzimuth == m2.LimiterRayAzimuth;

        }

        public int GetHashCode(FlameDetectorModel model)
        {
            // All three factors are compared in both Equals and EqualsPropertiesOnly, so models
            // that are equal always get the same hash; for example 20 * 45 * 90 gives 81000 for
            // any model with those three values.
            return (model.MaxRange * model.UpAngle * model.HorizAngle).GetHashCode();
        }
    }
}
