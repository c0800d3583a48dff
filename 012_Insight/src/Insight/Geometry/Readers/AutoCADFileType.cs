/*
 * Internal reader file kinds DWG, DXF and DWF; DWG is the default.
 */
namespace Insight.Geometry.Readers
{
    enum AutoCADFileType { DWG, DXF, DWF}
}
