/*
 * A serializable list of flame detectors with copy constructors.
 */
using Detect3D.FireMapping;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Detect3D.Optimization
{
    [Serializable()]
    public class FlameDetectorSet : List<FlameDetector>
    {

        internal FlameDetectorSet()
            : base()
        {
        }

        /// <summary>
        /// Both copy constructors pre-size capacity to the source count and hold the same detector
        /// objects as the source.
        /// </summary>
        internal FlameDetectorSet(FlameDetectorSet another)
            : base(another.Count)
        {
            foreach (FlameDetector det in another)
            {
                this.Add(det);
            }
        }

        internal FlameDetectorSet(List<FlameDetector> detectors)
            : base(detectors.Count)
        {


            foreach (FlameDetector det in detectors)
            {
                this.Add(det);
            }
        }
    }
}
