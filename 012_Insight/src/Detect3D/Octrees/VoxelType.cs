namespace Detect3D.Octrees
{
    /// <summary>
    /// Used to specify a voxel's type - whether it is outside of the volume it was created to represent, inside
    /// or whether it is on the boundary
    /// </summary>
    enum VoxelType { Outside, Intersected, Inside }
}
