// Stand-in for the outside TALLENEX shared library: the system strings of its message boxes.
namespace TALLENEX.Shared.StruCad
{
    public static class StruCadSystemStrings
    {
        public static string StruCadErrorCaption
        {
            get { return "Error"; }
        }
    }
}
