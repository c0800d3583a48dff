/*
 * Exercises the recognition tree and its check box. Layout, document and stamp-field callbacks
 * build nested nodes, a stamp field reports a moved area as a change, clicks cycle a document's
 * check state, and the colour check box cycles three states. The Tree subclass reaches the
 * protected mouse handlers, so clicks run without real input.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RecognizeCtrls;
using RecognizeInterface;
using RecognizeLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RecognizeInterface.Tests
{
    public class RecognizeTreeTests
    {
        /// <summary>The tree as the recognition engine drives it, with its mouse handlers reachable.</summary>
        class Tree : CommonRecognizeTreeView
        {
            public Tree() : base(new ViewControl()) { }
            public void Click(TreeNode node)
            {
                // The point lies half the node's height in from its left edge, at its vertical
                // middle. For example, bounds at (40, 16) with height 16 give (48, 24).
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, node.Bounds.X + node.Bounds.Height / 2, node.Bounds.Y + node.Bounds.Height / 2, 0);
                treeView_OnMouseDown(this, e);
                treeView_OnMouseUp(this, e);
            }
        }

        class Box : ColorCheckBox
        {
            /// <summary>
            /// Calls the protected handler directly with a left click at (5, 5).
            /// </summary>
            public void LeftClick() { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)); }
        }

        static DocumentParam Doc(string name, byte state = 1)
        {
            // layoutId 7 matches the layout the tests create with onNewLayout(7, ...).
            return new DocumentParam { name = name, layoutId = 7, area = new AreaInfo(0, 420, 0, 297), stampId = 1, stampScale = 1, state = state };
        }

        [Fact]
        public void RecognisedLayoutsDocumentsAndFieldsFormTheTree()
        {
            Tree tree = new Tree();
            TreeNode file = new TreeNode("plan.dwg");
            tree.Nodes.Add(file);
            tree.SetParentNode(file);

            LayoutTreeNode layout = tree.onNewLayout(7, "Model", new AreaInfo(0, 841, 0, 594));
            // Asking again for id 7 returns the same node, and without an area its upper X of 841
            // stays as first given.
            Assert.Same(layout, tree.onNewLayout(7, "Model"));
            tree.onNewDocument(Doc("Лист 1"), layout);
            // The field arrives after the first "Лист 1" and ends up under that document's
            // variant.
            tree.onTextFound(new StampFieldParam { name = "Обозначение документа", value = "12-АР", area = new AreaInfo(300, 420, 0, 40) });
            tree.onNewDocument(Doc("Лист 2"), layout);
            // A repeated name turns the document into a MainDocumentTreeNode holding both as
            // numbered radio-button variants, whose texts end in a space. A unique name such as
            // "Лист 2" stays a plain node.
            tree.onNewDocument(Doc("Лист 1"), layout);

            Assert.Equal(new[] { layout }, file.Nodes.Cast<TreeNode>());
            Assert.Equal(841, layout.Area.boundUpperX);
            MainDocumentTreeNode main = Assert.IsType<MainDocumentTreeNode>(layout.Nodes.Cast<TreeNode>().Single(n => n.Text == "Лист 1"));
            Assert.Equal(new[] { "Вариант - 1 ", "Вариант - 2 " }, main.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.All(main.Nodes.Cast<DocumentTreeNode>(), d => Assert.True(d.isRadioButton));
            StampTreeNode field = Assert.IsType<StampTreeNode>(Assert.Single(main.Nodes[0].Nodes));
            Assert.Equal("Обозначение документа - 12-АР", field.Text);
            // The field's value heads the name the variant evaluates.
            Assert.Equal("12-АР", ((DocumentTreeNode)main.Nodes[0]).EvalName().Split(' ')[0]);
            Assert.Contains(layout.Nodes.Cast<TreeNode>(), n => n.Text == "Лист 2" && !(n is MainDocumentTreeNode));
        }

        [Fact]
        public void FieldAreaGrownAfterLoadingIsReportedAsAChange()
        {
            StampTreeNode field = new StampTreeNode("Лист", "1", 7, new AreaInfo(10, 20, 0, 5));
            // InitValues records the baseline that CmpValues compares against, so an untouched
            // field reports no change.
            field.InitValues();
            field.CmpValues();
            Assert.False(field.isChanged);

            // The lower X moves from 10 to 5 and the upper X from 20 to 15.
            field.UpdateArea(new AreaInfo(5, 15, 0, 5), false);
            field.CmpValues();
            Assert.True(field.isChanged);
        }

        [Fact]
        public void ClickingADocumentCyclesUncheckedColourMonochrome()
        {
            Tree tree = new Tree { Dock = DockStyle.Fill };
            // The tree is shown in a real form, then expanded with pending messages processed, so
            // the node has bounds for Tree.Click to aim at.
            using (Form form = new Form())
            {
                form.Controls.Add(tree);
                form.Show();
                LayoutTreeNode layout = tree.onNewLayout(7, "Model");
                tree.Nodes.Add(layout);
                tree.onNewDocument(Doc("Лист 1", 0), layout);
                DocumentTreeNode doc = tree.RecognizedDocument;
                int checkedEvents = 0;
                tree.afterCheckedEvent += (s, e) => checkedEvents++;
                tree.ExpandAll();
                Application.DoEvents();
                Assert.Equal(StateDTN.Unchecked, doc.state);
                Assert.False(doc.Checked);

                // Each click moves Unchecked to CheckedColor, then CheckedMonochrome, then back to
                // Unchecked. Checked is true in both checked states, and afterCheckedEvent fires
                // once per click, 3 in all.
                tree.Click(doc);
                Assert.Equal(StateDTN.CheckedColor, doc.state);
                Assert.True(doc.Checked);
                tree.Click(doc);
                Assert.Equal(StateDTN.CheckedMonochrome, doc.state);
                Assert.True(doc.Checked);
                tree.Click(doc);
                Assert.Equal(StateDTN.Unchecked, doc.state);
                Assert.False(doc.Checked);
                Assert.Equal(3, checkedEvents);
            }
        }

        [Fact]
        public void CheckBoxCyclesItsThreeStatesAndReportsEachChange()
        {
            Box box = new Box();
            int changes = 0;
            box.StateDTNChangedEvent += (s, e) => changes++;

            // From its initial state the box goes to CheckedMonochrome, then NoCheck, then
            // CheckedColor, raising one StateDTNChangedEvent per click.
            box.LeftClick();
            Assert.Equal(StateDTN.CheckedMonochrome, box.state);
            box.LeftClick();
            Assert.Equal(StateDTN.NoCheck, box.state);
            box.LeftClick();
            Assert.Equal(StateDTN.CheckedColor, box.state);
            Assert.Equal(3, changes);

            // Setting state directly raises no event, so the count stays at 3.
            box.state = StateDTN.CheckedColor;
            Assert.Equal(3, changes);
        }
    }
}
