/*
 * Internal export targets; the names mix cases, so d3d and D3DPerformanceStandard are separate
 * members.
 */
namespace Insight.Export
{
    enum ExportFileTypes { PNG, Excel, Word, PDF, CSV, XML, D3DPerformanceStandard, STLA, STLB, DWG, d3d, ifx}
}
