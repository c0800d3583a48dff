// Stand-in for the outside database library DataBaseCom: the states of a file's recognition and
// what each state allows, and the connection parameters (the plug-in sets them to null, so it
// opens no database).
namespace DataBaseCom
{
    public enum StateRecognize : byte
    {
        NOT = 0,
        IN_RECOGNIZED = 1,
        WaitEdit = 2,
        RECOGNIZED = 3,
        ERROR = 4,
    }

    public static class CommonSatates
    {
        /// <summary>A file not being recognised right now may be recognised (again).</summary>
        public static bool CanTryRecognize(StateRecognize _state)
        {
            return _state != StateRecognize.IN_RECOGNIZED;
        }

        /// <summary>Only recognised documents, checked or not, may be printed or exported.</summary>
        public static bool CanTryPrint(StateRecognize _state)
        {
            return _state == StateRecognize.WaitEdit || _state == StateRecognize.RECOGNIZED;
        }

        public static bool CanTryExport(StateRecognize _state)
        {
            return CanTryPrint(_state);
        }
    }

    /// <summary>Connection parameters of the recognition database.</summary>
    public class DatabaseParameters
    {
        public string connectionString = "";
    }
}
