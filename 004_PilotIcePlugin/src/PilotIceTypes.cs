/*
 * Static accessors that read fixed keys from the global publication settings: PilotIceTypes reads
 * configured type names under prefix 0 and DocumentAttributes reads document attribute names under
 * prefix 1. Each read needs GlobalPublication.Init first.
 */
namespace PilotIcePlugin
{
    internal class PilotIceTypes
    {
        public static string Project
        {
            get
            {
                // Gives an empty string when no entry matches, and null when the entry exists but
                // was never filled or auto-filled.
                return GlobalPublication.settings.GetValue("Project", 0);
            }
        }

        public static string Document
        {
            get
            {
                return GlobalPublication.settings.GetValue("Document", 0);
            }
        }

        public static string ProjectFolder
        {
            get
            {
                return GlobalPublication.settings.GetValue("ProjectFolder", 0);
            }
        }

        public static string File
        {
            get
            {
                return GlobalPublication.settings.GetValue("File", 0);
            }
        }

    }


    internal class DocumentAttributes
    {
        public static string Name
        {
            get 
            {
                // Prefix 1 selects the document attribute entries, not the section entries under
                // prefix 2 that share the Name and Code keys.
                return GlobalPublication.settings.GetValue("Name", 1);
            }
        }

        public static string Code
        {
            get
            {
                return GlobalPublication.settings.GetValue("Code", 1);
            }
        }

        public static string SheetNumber
        {
            get
            {
                return GlobalPublication.settings.GetValue("SheetNumber", 1);
            }
        }

        public static string DocumentType
        {
            get
            {
                return GlobalPublication.settings.GetValue("DocumentType", 1);
            }
        }
    }
}
