/*
 * Holds the parameters for generating and meshing a CFD octree, and raises PropertyChanged through
 * NotifyChanged when most of them are set. Some setters derive state: Inflows builds the
 * entity-to-inflow lookup, Is2D picks a restricting divide function from TwoDimType, and
 * AngleFromX caches its sine and cosine. GetZLevels turns the Z bounds and boundary-layer settings
 * into graded layer heights, and AdjustToNmin shrinks sizes so that at least nmin voxels fit
 * across X and Y. OnDeserialization restores state that serialization drops, and
 * CopySettingsForExpansion yields a new instance that carries only the bounds, angle,
 * boundary-layer and voxel max size values.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using Insight.CFD;
using Insight.Common;
using Insight.Common.Units;
using Insight.Maths;
using Ionic.Zlib;
using Microsoft.VisualBasic.FileIO;
using MoreLinq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;

namespace Insight.Octrees
{
    /// <summary>
    /// Contains all the settings used to generate and mesh an octree. All values initialize to sensible default values
    /// Change as needed to run meshing correctly
    /// </summary>
    [Serializable]
    public class CFDOctreeSettings : OctreeSettings,IDeserializationCallback, INotifyPropertyChanged
    {

        #region Fields

        internal float mergeFactor = 0.05f;
        internal float divideFactor = 0.2f;
        internal float lengthNormalizationFactor = 1;
        internal float customMergeFactor = 0.05f;
        internal float customDivideFactor = 0.2f;
        internal float customLengthNormalizationFactor = 1;
        internal TwoDimensionalType TwoDimType;
        internal List<Scalar> customDivideScalars;
        internal List<Scalar> adaptionValueScalars;
        internal float adaptionValueDivideFactor;
        internal int adaptionValueDivideLevel = 2;
        /// <summary>
        /// Inflows and its lookup are not serialized, so they are null after deserialization until
        /// OnDeserialization sets an empty list.
        /// </summary>
        [NonSerialized]
        private List<Inflow> inflows;
        [NonSerialized]
        private Dictionary<InflowMesh, Inflow> inflowMeshDictionary;
        private int maxTriangles;
        private int maxAspectRatio = 2;
        private float voxelMaxSize = 5;
        bool autoAdjustVoxelMaxSize;
        bool autoAdjustVoxelMinSize;
        float minimumEdgeLength;
        float minimumInitialEdgeLength;
        float neckTolerance;
        /// <summary>
        /// ExpandConcentration and ExpandFluid are not serialized and come back null after
        /// deserialization.
        /// </summary>
        [NonSerialized]
        private VolumeFraction expandConcentration;
        [NonSerialized]
        private Fluid expandFluid;
        /// <summary>
        /// Checked by OnDeserialization: a deserialized false copies the max-size flag into the
        /// min-size flag.
        /// </summary>
        bool hasAutoMinSetting = true;

        private bool is2D;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Inflows associated with the octree
        /// </summary>
        internal List<Inflow> Inflows
        {
            get { return inflows; }
            set
            {
                // A null list throws from Any. Each assignment replaces the lookup rather than
                // merging into it.
                if (value.Any(inf => inf is InflowGroup))
                    throw new Exception("Inflow group added to octree settings");
                inflows = value;
                InflowMeshDictionary = new Dictionary<InflowMesh, Inflow>(inflows.Count);
                foreach (var inflow in Inflows)
                {
                    // Generating a missing entity first keeps the dictionary key from being null.
                    if (inflow.InflowEntity == null)
                        inflow.GenerateInflowEntity(false);
                    // Add throws if two inflows share one entity.
                    InflowMeshDictionary.Add(inflow.InflowEntity, inflow);
                }
                NotifyChanged(nameof(Inflows));
            }
        }

        /// <summary>
        /// Dictionary for faster look-up during octree generation, each entity is represented only once (if an inflow has Any1DCenterLineType or Any2DSurfaceType, there will be a
        /// single entry for them both
        /// </summary>
        internal Dictionary<InflowMesh, Inflow> InflowMeshDictionary
        {
            get { return inflowMeshDictionary; }
            set { inflowMeshDictionary = value; NotifyChanged(nameof(InflowMeshDictionary)); }
        }
        internal int MaxTriangles { get => maxTriangles; set => maxTriangles = value; }

        internal int MaxAspectRatio
        {
            get { return maxAspectRatio; }
            set
            {
                maxAspectRatio = value;
                NotifyChanged(nameof(MaxAspectRatio));
            }
        }

        /// <summary>
        /// The maximum size of a voxel in a direction (independent of length normalization factors)
        /// </summary>
        public float VoxelMaxSize
        {
            get { return voxelMaxSize; }
            set
            {
                voxelMaxSize = value;
                NotifyChanged(nameof(VoxelMaxSize));
            }
        }

        /// <summary>
        /// Whether the octree should be refined further to remove inflow triangles which are larger than the max voxel size
        /// </summary>
        public bool AutoAdjustVoxelMaxSize
        {
            get { return autoAdjustVoxelMaxSize; }
            set
            {
                autoAdjustVoxelMaxSize = value; NotifyChanged(nameof(AutoAdjustVoxelMaxSize));
            }
        }

        /// <summary>
        /// Whether voxels smaller than the max voxel size should be generated to conform the minimum distance restrictions
        /// </summary>
        public bool AutoAdjustVoxelMinSize
        {
            get { return autoAdjustVoxelMinSize; }
            set {autoAdjustVoxelMinSize = value; NotifyChanged(nameof(AutoAdjustVoxelMinSize)); }
        }

        internal float MinimumEdgeLength { get => minimumEdgeLength; set => minimumEdgeLength = value; }
        internal float MinimumInitialEdgeLength { get => minimumInitialEdgeLength;set=> minimumInitialEdgeLength = value; }

        /// <summary>
        /// A measure of the relative tightness of the geometry 0 is loose, 1 is tight
        /// </summary>
        public float NeckTolerance { get => neckTolerance; set => neckTolerance = value; }

        /// <summary>
        /// ExpandConcentration of volume fraction to generate an outer boundary layer at (requires ExpandFluidType to be specified)
        /// </summary>
        public VolumeFraction ExpandConcentration { get => expandConcentration; set { expandConcentration = value; NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(ExpandConcentration)); } }

        /// <summary>
        /// Fluid which to use in the ExpandConcentration volume fraction for the boundary layer
        /// </summary>
        public Fluid ExpandFluid { get => expandFluid; set { expandFluid = value; NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(ExpandFluid)); } }

        public bool Is2D
        {
            get { return is2D; }
            set
            {
                is2D = value;
                // TwoDimType must be set before Is2D, because changing TwoDimType later does not
                // update RestrictDivideFunction.
                if (is2D)
                {
                    if (TwoDimType == TwoDimensionalType.XY)
                        RestrictDivideFunction = new OctreeDivideFunctions(DivideFunctionType.DivideXYOnly);
                    else
                        RestrictDivideFunction = new OctreeDivideFunctions(DivideFunctionType.DivideXZOnly);
                }
                else
                {
                    RestrictDivideFunction = null;
                }
                NotifyChanged(nameof(Is2D));
            }
        }

        public bool BoundaryLayerGrading
        {
            get { return boundaryLayerGrading; }
            set { boundaryLayerGrading = value; NotifyChanged(nameof(BoundaryLayerGrading)); }
        }

        public double BoundaryLayerInitialSize
        {
            get { return boundaryLayerInitialSize; }
            set { boundaryLayerInitialSize = value; NotifyChanged(nameof(BoundaryLayerInitialSize)); }
        }
        public double BoundaryLayerExpansionRatio
        {
            get { return boundaryLayerExpansionRatio; }
            set { boundaryLayerExpansionRatio = value; NotifyChanged(nameof(BoundaryLayerExpansionRatio)); }
        }

        internal double AngleFromX
        {
            get { return angleFromX; }
            set
            {
                angleFromX = value;
                // For example, an angle of 90 caches a sine of 1 and a cosine of about 0.
                sinAngleFromX = Math.Sin(Utilities.deg2rad(angleFromX));
                cosAngleFromX = Math.Cos(Utilities.deg2rad(angleFromX));
            }
        }

        internal double SinAngleFromX => sinAngleFromX;

        internal double CosAngleFromX => cosAngleFromX;

        #endregion Properties
        double boundaryLayerInitialSize = 0.1;
        double boundaryLayerExpansionRatio = 1.25;
        /// <summary>
        /// A cosine of 1, with the sine defaulting to 0, matches the default angle of 0 before
        /// AngleFromX is ever set.
        /// </summary>
        double cosAngleFromX = 1;

        internal LengthPoint3D InternalPoint { get; set; }

        /// <summary>
        /// Subscribers are kept out of serialization, so the event is null after deserialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        internal OctreeDivideFunctions DivideFunction 
        { 
            get=>divideFunction;
            set=>divideFunction=value; 
        }
        private void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        internal OctreeDivideFunctions RestrictDivideFunction { get => restrictDivideFunction; set => restrictDivideFunction = value; }

        public CFDOctreeSettings()
        {
            
        }

        internal CFDOctreeSettings CopySettingsForExpansion()
        {
            // Fields not set here keep their defaults, so the copy has no inflows, is not 2D and
            // has no divide functions.
            var settings = new CFDOctreeSettings()
            {
                MaxPoint = new Point3D(MaxPoint.X, MaxPoint.Y, MaxPoint.Z),
                MinPoint = new Point3D(MinPoint.X, MinPoint.Y, MinPoint.Z),
                AngleFromX = AngleFromX,
                BoundaryLayerGrading = BoundaryLayerGrading,
                BoundaryLayerExpansionRatio = BoundaryLayerExpansionRatio,
                boundaryLayerInitialSize = BoundaryLayerInitialSize,
                VoxelMaxSize = VoxelMaxSize
            };
            return settings;
        }

        internal List<double> GetZLevels()
        {
            var dz = MaxPoint.Z - MinPoint.Z;

            double z;
            var r = boundaryLayerExpansionRatio;
            var equalR = 1d;
            var firstZ = boundaryLayerInitialSize;
            var maxDz = VoxelMaxSize;
            var equalUpperN = 0;
            var requireSeriesRestriction = double.MaxValue;
            int k = 0;
            // Each pass reserves k layers of full VoxelMaxSize height and fits a geometric series
            // starting at BoundaryLayerInitialSize to the remaining height z. It stops once the
            // series' last term, firstZ*equalR^(n-1), no longer exceeds VoxelMaxSize.
            while (requireSeriesRestriction > maxDz)
            {
                z = dz - k * maxDz;
                equalUpperN = Utilities.GeometricSeriesFindUpperN(firstZ, r, z);
                equalR = Utilities.GeometricSeriesFindCommonRatio(firstZ, equalUpperN, z, r);
                requireSeriesRestriction = firstZ * Utilities.IntegerPower(equalR, equalUpperN - 1);
                k++;
            }

            // The count includes MinPoint.Z itself, so n1 levels bound n1-1 layers.
            int n1 = equalUpperN + k;
            var zLevels = new List<double>(n1);
            zLevels.Add(MinPoint.Z);
            for (int i = 1; i < n1; i++)
            {
                // Layers grow by equalR but are capped at VoxelMaxSize. With MinPoint.Z 0, firstZ
                // 0.1 and equalR 1.25, the levels start 0, 0.1, 0.225.
                zLevels.Add(zLevels[i - 1] + Math.Min(maxDz, firstZ * Utilities.IntegerPower(equalR, i - 1)));
            }
            // The final level is snapped to MaxPoint.Z so that rounding in the sums cannot leave
            // the top short or past the bound.
            zLevels[n1 - 1] = MaxPoint.Z;
            return zLevels;
        }

        private double angleFromX;
        private double sinAngleFromX;
        private bool xyGrading;
        private bool boundaryLayerGrading;
        private OctreeDivideFunctions divideFunction;
        private OctreeDivideFunctions restrictDivideFunction;

        internal bool XYGrading { get => xyGrading; set => xyGrading = value; }

        internal void AdjustToNmin(int nmin)
        {
            // With VoxelMaxSize 5, an X extent of 20, a Y extent of 40 and nmin 8, the candidates
            // are 5, 2.5 and 5, so the factor is 0.5. VoxelMaxSize then becomes 2.5 and a
            // BoundaryLayerInitialSize of 0.1 becomes 0.05.
            var maxAdjustmentFactor = (float)Utilities.Min3(VoxelMaxSize, (MaxPoint.X - MinPoint.X) / nmin,(MaxPoint.Y-MinPoint.Y)/nmin)/ VoxelMaxSize;
            if (AutoAdjustVoxelMaxSize)
            {
                VoxelMaxSize *= maxAdjustmentFactor;
                BoundaryLayerInitialSize = BoundaryLayerInitialSize * maxAdjustmentFactor;
            }

            // Minimum lengths shrink only when the factor is below 1, so a factor of 1 leaves them
            // as they are.
            if (autoAdjustVoxelMinSize && maxAdjustmentFactor < 1)
            {
                MinimumInitialEdgeLength = MinimumInitialEdgeLength * maxAdjustmentFactor;
                MinimumEdgeLength = MinimumEdgeLength * maxAdjustmentFactor;
            }
        }

        public void OnDeserialization(object sender)
        {
            // Runs after the fields are restored, so the two auto flags stay consistent.
            if (!hasAutoMinSetting)
            {
                AutoAdjustVoxelMinSize = AutoAdjustVoxelMaxSize;
                hasAutoMinSetting = true;
            }
                
            // Going through the setter also builds an empty InflowMeshDictionary.
            if (Inflows == null)
            {
                Inflows = new List<Inflow>();
            }
                
        }
    }
}
