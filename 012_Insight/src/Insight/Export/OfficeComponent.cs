/*
 * Internal list of four components: Word, Excel, PowerPoint and Outlook.
 */
namespace Insight.Export
{
    enum OfficeComponent { Word, Excel, PowerPoint, Outlook }
}
