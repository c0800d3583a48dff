namespace Insight.CFD
{
    /// <summary>
    /// Choice of function used to determine adaption levels based on flow feature parameters
    /// </summary>
    enum DivideFunctionType
    {
        /// <summary>
        /// Legacy adaption type 1 used for 2D solutions
        /// </summary>
        DivideXYOnly, 
        /// <summary>
        /// Legacy adaption type 1 used for 2D solutions
        /// </summary>
        DivideXZOnly, 
        /// <summary>
        /// No explicit values are assigned, so inserting or reordering members shifts the integer
        /// of every later member.
        /// </summary>
        DivideYZOnly, 
        /// <summary>
        /// Legacy adaption type 2B used for 3D solutions, a combination of the 3 Divide functions below
        /// </summary>
        BackgroundDivide, 
        /// <summary>
        /// Legacy adaption type 2B uses this function
        /// </summary>
        BoundaryLayerDivide, 
        /// <summary>
        /// Legacy adaption type 2B uses this function
        /// </summary>
        JetDivide, 
        /// <summary>
        /// Legacy adaption type 3 used for 3D solutions, a combination of BoundaryLayerDivide, JetDivide, GroundLevelBoundaryLayerRestriction, and SurfaceMountedCube
        /// </summary>
        CombinedFunctions,
        /// <summary>
        /// Legacy adaption type 3&7 uses this function
        /// </summary>
        GroundLevelBoundaryLayerRestriction,
        WallDivide,
        /// <summary>
        /// Legacy adaption type 3-7 uses this function
        /// </summary>
        SurfaceMountedCube, 
        SMCRestrict
    }
}
