/*
 * Checks how a PluginDocument shows itself in a property grid. Stamp fields filled through
 * PluginTreeBuilder.FillDocument appear as read-only descriptors in their own category, beside the
 * document's own properties. Entries added to Props appear as editable properties that can be
 * reset to their default. The second test builds a document tree node from a list of stamp fields
 * and checks that it is hung under the sheet node it is given.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CommonPlugin;
using LogicPlugin;
using RecognizeLib;
using Xunit;

namespace LogicPlugin.Tests
{
    public class DocumentPropertiesTests
    {
        [Fact]
        public void RecognisedFieldsShowAsGridPropertiesBesideTheDocumentsOwn()
        {
            PluginDocument doc = new PluginDocument();
            // Filling the same field name twice keeps both values, and Page follows the last sheet
            // filled: with 3 and then 4, Page is asserted to be 4.
            PluginTreeBuilder.FillDocument("Обозначение документа", "123-АБ-КЖ", doc);
            PluginTreeBuilder.FillDocument("Лист", "3", doc);
            PluginTreeBuilder.FillDocument("Лист", "4", doc);
            doc.Props.Add("Примечание", new CustomProperty { Name = "Примечание", Category = "Дополнительная информация", DefaultValue = "нет", Desc = "Свободный текст" });

            PropertyDescriptorCollection props = TypeDescriptor.GetConverter(doc).GetProperties(doc);

            Assert.Contains(props.Cast<PropertyDescriptor>(), p => p.Name == "Section");
            PropertyDescriptor code = props.Find("Обозначение документа", false);
            Assert.Equal("Распознанные поля", code.Category);
            Assert.True(code.IsReadOnly);
            Assert.Equal("123-АБ-КЖ", code.GetValue(doc));
            // Both sheet entries show up as separate descriptors with the same name, in the order
            // they were filled; props.Find would return only the first, so the values are gathered
            // with Where.
            Assert.Equal(new[] { "3", "4" }, props.Cast<PropertyDescriptor>().Where(p => p.Name == "Лист").Select(p => p.GetValue(doc)));
            Assert.Equal("123-АБ-КЖ", doc.Code);
            Assert.Equal(4, doc.Page);

            PropertyDescriptor note = props.Find("Примечание", false);
            Assert.False(note.IsReadOnly);
            Assert.Equal("Свободный текст", note.Description);
            Assert.Equal("нет", note.GetValue(doc));
            // CanResetValue stays false while the value equals DefaultValue, turns true once
            // SetValue changes it, and ResetValue writes DefaultValue back.
            Assert.False(note.CanResetValue(doc));
            note.SetValue(doc, "см. лист 2");
            Assert.Equal("см. лист 2", doc.Props["Примечание"].Value);
            Assert.True(note.CanResetValue(doc));
            note.ResetValue(doc);
            Assert.Equal("нет", doc.Props["Примечание"].Value);

            // The copy constructor must give the copy its own CustomProperty objects, since
            // changing the copy's value leaves the original's value at its default.
            PluginDocument copy = new PluginDocument(doc);
            copy.Props["Примечание"].Value = "копия";
            Assert.Equal("нет", doc.Props["Примечание"].Value);
        }

        [Fact]
        public void StampFieldsMakeADocumentKeepingRepeatedNamesAndTheSection()
        {
            TreeNode sheet = new TreeNode("Model");
            PluginDocumentTreeNode node = PluginTreeBuilder.makeXPSTreeNode(new List<StampFieldParam>
            {
                new StampFieldParam { name = "Обозначение документа", value = "12-01-ПБ" },
                new StampFieldParam { name = "Разработал", value = "Иванов" },
                new StampFieldParam { name = "Разработал", value = "Петров" },
            }, sheet);

            // makeXPSTreeNode both adds the new node to the sheet's Nodes and returns it, so the
            // single child is the same object.
            Assert.Same(node, Assert.Single(sheet.Nodes));
            PluginDocument doc = (PluginDocument)node.DBItem;
            // Two entries named alike both survive in Props, so the values are filtered by Name
            // rather than looked up by key.
            Assert.Equal(new[] { "Иванов", "Петров" }, doc.Props.Values.Where(p => p.Name == "Разработал").Select(p => p.Value));
            // No section field is given among the stamp fields, yet Section is filled; the
            // expected text comes from the recognised fields alone.
            Assert.Equal("Мероприятия по обеспечению пожарной безопасности", doc.Section);
        }
    }
}
