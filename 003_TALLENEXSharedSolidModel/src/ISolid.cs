/*
 * Declares the bounding-box query a solid answers under a given transform.
 */
namespace TALLENEX.Shared.SolidModel {
    using TALLENEX.Shared.Geometry;

    public interface ISolid {
        Box GetBoundingBox(Matrix4 transform);
    }
}
