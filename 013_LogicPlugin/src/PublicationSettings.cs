/*
 * Holds string constants grouped by prefix: the t_ values Section through File, the ad_ values
 * Name, Code, SheetNumber and DocumentType, and the as_ values Name and Code; instances carry no
 * state.
 */
namespace LogicPlugin
{
  public class PublicationSettings
  {
    public const string t_Section = "Section";
    public const string t_Subsection = "Subsection";
    public const string t_Project = "Project";
    public const string t_Document = "Document";
    public const string t_ProjectFolder = "ProjectFolder";
    public const string t_File = "File";

    public const string ad_Name = "Name";
    public const string ad_Code = "Code";
    public const string ad_SheetNumber = "SheetNumber";
    public const string ad_DocumentType = "DocumentType";

    public const string as_Name = "Name";
    public const string as_Code = "Code";

    public PublicationSettings()
    {
    }
  }
}
