// Stand-in for the Teigha engine's .NET API (Teigha.TG: DGN database and element ids).
// The native engine is not available; nothing is read from DGN files.
using Teigha.Core;

namespace Teigha.TG
{
    public class OdDgElementId
    {
    }

    public class OdDgDatabase : OdRxObject
    {
    }
}
