/*
 * Static helpers for ribbon customization: reading and writing workspace ribbon data as XML
 * strings, composing and splitting ids qualified by a menu group name, comparing alias
 * collections, mapping button settings to styles, and issuing element ids and UIDs. Only SplitId
 * does work of its own, by delegating to ExtractMenuGroupName and ExtractId. The other members
 * return fixed values (null, false, DropDownFollow or LargeWithText) or do nothing.
 */
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;

namespace Teigha.Customization
{
    public static class RibbonUtil
    {
        public static WSRibbonRoot ReadRibbonWorkspaceData(string sXml)
        {
            return null;
        }

        public static string WriteRibbonWorkspaceData(WSRibbonRoot wsRibbonRoot)
        {
            return null;
        }

        public static string FormatId(string sMenuGroupName, string sId)
        {
            return null;
        }

        /// <summary>
        /// Hands the menu group name and the id part back through the out parameters.
        /// </summary>
        public static void SplitId(string sQualifiedId, out string sMenuGroupName, out string sIdPart)
        {
            // Both parts come from the same qualified id through separate calls. Since both
            // extractors return null, both out parameters come back null for any input, including
            // a null id.
            sMenuGroupName = ExtractMenuGroupName(sQualifiedId);
            sIdPart = ExtractId(sQualifiedId);
        }

        public static string ExtractId(string sQualifiedId)
        {
            return null;
        }

        public static string ExtractMenuGroupName(string sQualifiedId)
        {
            return null;
        }

        /// <summary>
        /// Returns false for every id, so callers that branch on it always take the path without a
        /// menu group.
        /// </summary>
        public static bool HasMenuGroup(string sQualifiedId)
        {
            return false;
        }

        /// <summary>
        /// Returns false even when both arguments are the same collection instance.
        /// </summary>
        public static bool IsEqual(AliasCollection aliases, AliasCollection aliases2)
        {
            return false;
        }

        private static RibbonSplitButtonBehavior GetSplitButtonBehavior(bool isSplit, bool isSynchronizedWithCurrentItem)
        {
            return RibbonSplitButtonBehavior.DropDownFollow;
        }

        /// <summary>
        /// The two GetButtonStyle overloads differ only in taking a RibbonItemSize or a
        /// RibbonImageSize. Both return LargeWithText whatever the text flag and orientation are.
        /// </summary>
        private static RibbonButtonStyle GetButtonStyle(bool bShowText, RibbonItemSize size, Orientation orientation)
        {
            return RibbonButtonStyle.LargeWithText;
        }

        private static RibbonButtonStyle GetButtonStyle(bool bShowText, RibbonImageSize size, Orientation orientation)
        {
            return RibbonButtonStyle.LargeWithText;
        }

        public static void IssueElementID(CustomizationSection cs, CustomizationElement parent,
                                          CustomizationElement child, string sID)
        {
        }

        /// <summary>
        /// Issue unique UIDs
        /// </summary>
        /// <param name="custSection">The customization section</param>
        /// <param name="item">The item to issue the UID for</param>
        /// <param name="sPrefix">The UID prefix</param>
        public static void IssueUIDFromCustomizationSection(CustomizationSection custSection, CustomizationElement item, string sPrefix)
        {
        }
    
    }//End of class RibbonUtil
}//End of Namespace
