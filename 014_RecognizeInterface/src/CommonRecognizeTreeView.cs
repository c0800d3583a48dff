/*
 * Shows recognition results as a tree of database, layout, document and stamp-field nodes. The
 * tree is filled through callbacks such as onNewLayout, onNewDocument and onTextFound, which
 * attach nodes under ParentNode or the selected node. Selecting a document node opens its database
 * file, layout and area in the shared ViewControl. Document nodes are owner-drawn with a check box
 * or radio button plus an XPS marker; a press and release both inside that box toggle the node,
 * update highlighting and raise afterCheckedEvent. PrintXPS walks a layout's ticked documents and
 * prints each one to an XPS file, with a companion .ini file listing its stamp fields.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.Reflection;
using RecognizeLib;
using RecognizeCtrls;

namespace RecognizeInterface
{
    /// <summary>Общий класс, определяющий дерево результатов модуля распознавания.</summary>
    public partial class CommonRecognizeTreeView : TreeView
    {
        /// <summary>
        /// Viewer shared by selection, highlighting and redraw; PrepareNode opens nothing when it
        /// is null.
        /// </summary>
        protected ViewControl viewControl;
        /// <summary>
        /// Node under which onNewLayout attaches new layouts and whose database it searches for
        /// existing ones; when null, the selected node is used instead.
        /// </summary>
        protected TreeNode ParentNode = null;

        protected DocumentTreeNode recognizedDocument = null; 
        /// <summary>
        /// Last stamp field added by onTextFound.
        /// </summary>
        protected StampTreeNode recognizedStampField = null;

        /// <summary>Распознанный документ.</summary>
        public DocumentTreeNode RecognizedDocument
        {
            get
            {
                return recognizedDocument;
            }
        }

        /// <summary>
        /// Set on mouse down when the press fell inside a node's check box. Mouse up acts only if
        /// it is still true, so the press and the release must both hit the box.
        /// </summary>
        protected bool ClickToCheck = false;  
        /// <summary>
        /// Optional callback told about each document node whose tick or XPS mode changes; it is
        /// skipped when null.
        /// </summary>
        protected ChangeState changeState = null;

        /// <summary>Делегат для событий AfterChecked.</summary>
        /// <param name="sender">Источник.</param>
        /// <param name="e">Аргумент события.</param>
        public delegate void AfterCheckedEventHandler(object sender, System.EventArgs e);

        /// <summary>Cобытие AfterCheckedEventHandler.</summary>
        public event AfterCheckedEventHandler afterCheckedEvent;

        /// <summary>Метод для вызова делегата afterCheckedEvent</summary>
        protected virtual void OnAfterChecked()
        {
            // Raised with empty arguments after each check-box hit handled in treeView_OnMouseUp.
            if (afterCheckedEvent != null)
                afterCheckedEvent(this, new EventArgs());
        }

        /// <param name="_treeNode">Дочернее требуемое значение для ParentNode.</param>
        public void SetParentNode(TreeNode _treeNode)
        {
            ParentNode = _treeNode;
        }
        
        /// <summary>Конструктор.</summary>
        /// <param name="_viewControl">Объект класса ViewControl.</param>
        public CommonRecognizeTreeView(ViewControl _viewControl)
        {
            viewControl = _viewControl;
            ImageList = CreateImageList();

            // Selecting a node opens it through PrepareNode, and the two mouse handlers together
            // detect clicks on a node's check box.
            AfterSelect += new TreeViewEventHandler(treeView_OnAfterSelect);
            this.MouseDown += new MouseEventHandler(treeView_OnMouseDown);
            this.MouseUp += new MouseEventHandler(treeView_OnMouseUp);

            // Setting TreeViewNodeSorter makes the TreeView sort its nodes with this comparer,
            // both now and as nodes are added.
            TreeViewNodeSorter = new NodeDocSorter.NodeDocSorter();
        }

        /// <summary>Список изображений.</summary>
        /// <returns>Объект класса ImageList.</returns>
        protected virtual ImageList CreateImageList()
        {
            ImageList imgList = new ImageList();
            // Images come from the assembly that defines MarkerType, read under that assembly's
            // name plus ".Properties.Resources".
            Assembly asm = Assembly.GetAssembly(new MarkerType().GetType());
            string baseName = asm.GetName().Name + ".Properties.Resources";
            ResourceManager rm = new ResourceManager(baseName, asm);

            // Insertion order fixes the indices: 0 is 1.gif, 1 is 4.gif, 2 is 2.gif and 3 is
            // 6.gif. So an ImageIndex of 2 elsewhere means 2.gif.
            imgList.Images.Add("1.gif", (Bitmap)rm.GetObject("_1"));
            imgList.Images.Add("4.gif", (Bitmap)rm.GetObject("_4"));
            imgList.Images.Add("2.gif", (Bitmap)rm.GetObject("_2"));
            imgList.Images.Add("6.gif", (Bitmap)rm.GetObject("_6"));

            return imgList;
        }

        /// <summary>Поиск базового узла, определенного типом.</summary>
        /// <param name="_node">Стартовый узел.</param>
        /// <param name="_type">Требуемый тип.</param>
        /// <returns>Объект класса TreeNode.</returns>
        protected TreeNode findBaseNode(TreeNode _node, string _type)
        {
            TreeNode n = _node;
            if (n != null)
            {
                // Climbs parents until a node's runtime class name equals _type. If none matches,
                // it stops at the root and returns that root, not null, so callers cast with "as"
                // to turn a miss into null. A null start returns null.
                while (n.Parent != null && n.GetType().Name != _type)
                    n = n.Parent;
            }
            return n;
        }

        /// <summary>Поиск узла базы данных.</summary>
        /// <param name="_treeNode">Стартовый узел.</param>
        /// <returns>Объект класса TreeNode.</returns>
        public virtual TreeNode treeView_findDatabaseNode(TreeNode _treeNode)
        {
            return findBaseNode(_treeNode, "DatabaseTreeNode");
        }

        /// <summary>Поиск узла Layout.</summary>
        /// <param name="_id">Идентификатор Layout.</param>
        /// <returns>Объект класса TreeNode.</returns>
        public TreeNode treeView_findLayoutNodeById(long _id, TreeNode treeNode = null)
        {
            TreeNode databaseNode = treeView_findDatabaseNode(treeNode == null ? this.SelectedNode : treeNode);
            if (databaseNode != null)
            {
                // Only direct children of the database node are searched, and each child is cast
                // to LayoutTreeNode, so that node must hold nothing else. With no start node and
                // no selection the result is null.
                foreach (TreeNode n in databaseNode.Nodes)
                {
                    if (((LayoutTreeNode)n).LayoutId == _id)
                    {
                        return n;
                    }
                }
            }
            return null;
        }

        /// <summary>Создание Layout.</summary>
        /// <param name="_id">Идентификатор Layout.</param>
        /// <param name="_key">Ключ Layout.</param>
        /// <returns>Объект класса LayoutTreeNode.</returns>
        public virtual LayoutTreeNode onNewLayout(long _id, string _key)
        {
            // A layout with the same id already under ParentNode's database is reused, so repeated
            // notices for one layout do not create duplicate nodes.
            LayoutTreeNode ltn = treeView_findLayoutNodeById(_id, ParentNode) as LayoutTreeNode;
            if (ltn != null)
                return ltn;
            ltn = new LayoutTreeNode(_id, _key);
            // The new node goes under ParentNode, or else under the selected node. With neither,
            // it is returned without being attached to the tree.
            if (ParentNode != null)
                ParentNode.Nodes.Add(ltn);
            else if (SelectedNode != null)
                SelectedNode.Nodes.Add(ltn);
            return ltn;
        }

        /// <summary>Создание Layout.</summary>
        /// <param name="_id">Идентификатор Layout.</param>
        /// <param name="_key">Ключ Layout.</param>
        /// <param name="_area">Область Layout.</param>
        /// <returns>Объект класса LayoutTreeNode.</returns>
        public virtual LayoutTreeNode onNewLayout(long _id, string _key, AreaInfo _area)
        {
            LayoutTreeNode ltn = onNewLayout(_id, _key);
            if (ltn != null)
            {
                // The area is recorded on the layout whether the node was just created or already
                // existed.
                ltn.AddDocumentArea(_id, _area, true);
                
            }
            return ltn;
        }
        public virtual void onSetLayoutSize(long _id, AreaInfo _area)
        {
            // Unlike onNewLayout, this searches from the selected node only, and an id with no
            // matching layout is ignored.
            LayoutTreeNode ltn = treeView_findLayoutNodeById(_id) as LayoutTreeNode;
            if (ltn != null)
            {
                ltn.AddDocumentArea(_id, _area, true);
                
            }
        }

        /// <summary>Добавление распознанного документа.</summary>
        /// <param name="_stampFieldParam">Штамп.</param>
        public virtual void onTextFound(StampFieldParam _stampFieldParam)
        {
            // Stamp fields attach to the current recognized document. With no such document, or
            // with an empty name or value, the field is dropped.
            if (recognizedDocument == null) return;
            if (_stampFieldParam.name.Length == 0 || _stampFieldParam.value.Length == 0) return;

            // The field takes the document's layout id, and AreaInfo receives the bounds in the
            // order lower X, upper X, lower Y, upper Y.
            recognizedStampField = new StampTreeNode(_stampFieldParam.name, _stampFieldParam.value, recognizedDocument.LayoutId,
                new AreaInfo(_stampFieldParam.area.boundLowerX, _stampFieldParam.area.boundUpperX,
                             _stampFieldParam.area.boundLowerY, _stampFieldParam.area.boundUpperY));
            // Index 2 is the 2.gif image added by CreateImageList.
            recognizedStampField.ImageIndex = 2;
            recognizedStampField.SelectedImageIndex = 2;

            recognizedDocument.Nodes.Add(recognizedStampField);
        }

        private void treeView_OnAfterSelect(object sender, TreeViewEventArgs e)
        {
            PrepareNode(e.Node);
        }

        public virtual bool PrepareNode(TreeNode _treeNode, bool _isShow = true)
        {
            // Only document nodes are opened, and only when a viewer exists; any other node
            // returns false.
            if (_treeNode is CommonDocumentTreeNode && viewControl != null)
            {
                DatabaseTreeNode dbNode = treeView_findDatabaseNode(_treeNode) as DatabaseTreeNode;
                if (dbNode == null)
                    return false;
                // Computed before documentOpen, so it reflects whether this file and layout were
                // already on screen. The SPDSProxy warning appears only when they were not.
                bool isOpened = dbNode.tempFileName == viewControl.DatabaseFilename && ((CommonDocumentTreeNode)_treeNode).LayoutId == viewControl.LayoutId;
                // The document is opened on every selection, even if it is already shown, using
                // the node's area and the database's container.
                viewControl.documentOpen(dbNode.tempFileName, ((CommonDocumentTreeNode)_treeNode).LayoutId, ((CommonDocumentTreeNode)_treeNode).Area, false, false, dbNode.container);
                if (!isOpened && dbNode.container != null && dbNode.container.isContainsSPDS(((CommonDocumentTreeNode)_treeNode).LayoutId))
                {
                    // With _isShow the box is an error with an OK button, and the method returns
                    // true. Without it, the user is asked Yes/No, and only No returns false, which
                    // lets callers cancel.
                    DialogResult dr = MessageBox.Show("Документ " + _treeNode.Text + " содержит объект SPDSProxy, который не отображается. " + (_isShow ? "" : "\r\nПродолжить?"), "Внимание!", _isShow ? MessageBoxButtons.OK : MessageBoxButtons.YesNo, _isShow ? MessageBoxIcon.Error : MessageBoxIcon.Question);
                    return (dr == DialogResult.No ? false : true);
                }

                return true;

            }
            else return false;
            
        }

        /// <summary>Создание документа.</summary>
        /// <param name="_documentParam">Параметры создаваемого документа.</param>
        /// <param name="_isRadioButton">Флаг узла radioButton.</param>
        /// <returns>Объект класса DocumentTreeNode.</returns>
        protected virtual DocumentTreeNode CreateDocument(DocumentParam _documentParam, bool _isRadioButton = false)
        {
            return new DocumentTreeNode(_documentParam.name, _documentParam.layoutId, _documentParam.area, _documentParam.stampId, _documentParam.stampScale, _documentParam.stampOffsetX, _documentParam.stampOffsetY, _isRadioButton);
        }

        public virtual void onNewDocument(DocumentParam _documentParam)
        {
            // The layout is looked up by the document's layout id starting from the selected node,
            // so the selection must lie inside the matching database.
            NewDocument(_documentParam, treeView_findLayoutNodeById(_documentParam.layoutId));            
        }

        public virtual void onNewDocument(DocumentParam _documentParam, TreeNode _treeNode)
        {
            NewDocument(_documentParam, _treeNode);
        }

        /// <summary>Поиск родительского узла.</summary>
        /// <param name="_layoutNode">Объект класса TreeNode.</param>
        protected virtual bool FindParentNode(TreeNode _layoutNode, ref string _newName, ref TreeNode _parentNode)
        {
            // The parent defaults to the layout itself. A return of true means no child shares
            // _newName, so the document can be added there under that name.
            _parentNode = _layoutNode;

            foreach (TreeNode n in _layoutNode.Nodes)
            {
                // A name clash turns the document into a variant. An existing group node is
                // reused; a plain document is wrapped in a new group that copies its state, is
                // added to the layout, and takes the old node as its first radio-button child.
                if (n.Text == _newName)
                {
                    if (n is MainDocumentTreeNode)
                    {
                        _parentNode = n;
                    }
                    else if (n is DocumentTreeNode)
                    {
                        _parentNode = new MainDocumentTreeNode((DocumentTreeNode)n);
                        ((MainDocumentTreeNode)_parentNode).state = ((DocumentTreeNode)n).state;

                        _layoutNode.Nodes.Add(_parentNode);
                        // The node is removed before being re-added because a TreeNode can belong
                        // to only one node collection at a time.
                        n.Remove();

                        ((DocumentTreeNode)n).isRadioButton = true;

                        _parentNode.Nodes.Add(n);
                        ((DocumentTreeNode)n).UpdateName();
                    }

                    // The caller's name becomes the next variant label; a freshly wrapped group
                    // holds one child, giving "Вариант - 2 ". Returning at once also ends the loop
                    // over the collection that was just modified.
                    _newName = "Вариант - " + Convert.ToString(_parentNode.Nodes.Count + 1) + " ";
                    return false;
                }
            }
            return true;
        }

        /// <summary>Переопределение поведения при отрисовке узла.</summary>
        /// <param name="e">Объект класса DrawTreeNodeEventArgs.</param>
        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            if (!e.Node.IsVisible)
                return;

            // Only recognition nodes with real bounds are custom-drawn; other nodes, and zero-size
            // ones, use default drawing.
            if (!(e.Node is RecognizeTreeNode) || e.Node.Bounds.Height == 0 || e.Node.Bounds.Width == 0)
            {
                e.DrawDefault = true;               
                return;
            }
           
            Font nodeFont = e.Node.NodeFont;
            if (nodeFont == null) 
                nodeFont = this.Font;
            // Hot-tracked nodes get an underlined copy of their font.
            if ((e.State & TreeNodeStates.Hot) != 0)
                nodeFont = new Font(nodeFont, FontStyle.Underline);

            // An extra "W" is measured so the text rectangle keeps some room after the text.
            Size txtSize = TextRenderer.MeasureText(e.Node.Text + "W", nodeFont);
            Rectangle rcText = new Rectangle(e.Node.Bounds.Location, new Size(txtSize.Width, e.Node.Bounds.Height));
            
            StringFormat stringFmt = new StringFormat(StringFormatFlags.NoWrap);
            stringFmt.Trimming = StringTrimming.None;

            Pen pen = new Pen(new SolidBrush(this.LineColor));
                                    
            try
            {
                if (e.Node is CheckedTreeNode)
                {
                    string stXPS = "XPS";
                    SizeF textSize; textSize = new SizeF();
                    Font bb = new Font(nodeFont.Name, nodeFont.Size, nodeFont.Style | FontStyle.Bold);
                    textSize = e.Graphics.MeasureString(stXPS, bb);
                    
                    // The check area is a square as wide as the row is high. For ticked non-radio
                    // nodes it is widened by the XPS width times 7/6; height 16 and word width 30
                    // give 16 + 210/6 = 51 pixels. The node must be a DocumentTreeNode for these
                    // casts.
                    Rectangle rcCheck = new Rectangle(e.Node.Bounds.Location, new Size(e.Node.Bounds.Height + (!((DocumentTreeNode)e.Node).isRadioButton && ((DocumentTreeNode)e.Node).Checked ? (int)textSize.Width * (stXPS.Length * 2 + 1) / (stXPS.Length * 2) : 0), e.Node.Bounds.Height));
                    // Letters begin right after the square part of the check area.
                    Rectangle rcXPSLetters = new Rectangle(rcCheck.X + rcCheck.Height, rcCheck.Y, rcCheck.Width, rcCheck.Height);
                    // Text is shifted right by the whole check area, so it never overlaps the box
                    // or the letters.
                    rcText = new Rectangle(rcText.Left + rcCheck.Width, rcText.Top, rcText.Width, rcText.Height);

                    e.Graphics.FillRectangle(new SolidBrush(BackColor), rcCheck);

                    // The box shrinks to (height−1) squared, then by 2 pixels on each side. Row
                    // height 16 gives an 11x11 box at offset (2, 2), the same square
                    // isClickToCheck tests.
                    pen.Width = 2; rcCheck.Size = new Size(rcCheck.Height - 1, rcCheck.Height - 1); rcCheck = Rectangle.Inflate(rcCheck, -2, -2);
                    if (((DocumentTreeNode)e.Node).isRadioButton)
                    {
                        e.Graphics.DrawEllipse(pen, rcCheck);

                        // The dot is inset 3 more pixels on each side, 5x5 in the 11x11 example.
                        if (e.Node.Checked)
                            e.Graphics.FillEllipse(new SolidBrush(Color.Black), Rectangle.Inflate(rcCheck, -3, -3));
                    }
                    else
                    {
                        e.Graphics.DrawRectangle(pen, rcCheck);

                        rcCheck = Rectangle.Inflate(rcCheck, -1, -1);
                        if (e.Node.Checked)
                        {
                            // A copy of the resource bitmap is drawn at natural size one pixel
                            // inside the border, then disposed straight away.
                            Bitmap bm = new Bitmap(Properties.Resources.Check);
                            e.Graphics.DrawImageUnscaled(bm, rcCheck);
                            bm.Dispose();
                        }

                        if (((DocumentTreeNode)e.Node).state != StateDTN.NoCheck)
                        {
                            // Monochrome draws the whole word in black. The other ticked state
                            // draws each letter in its own color, stepping a third of the word's
                            // width each time.
                            if (((DocumentTreeNode)e.Node).state == StateDTN.CheckedMonochrome)
                                e.Graphics.DrawString(stXPS, bb, new SolidBrush(Color.Black), rcXPSLetters);
                            else
                            {
                                int letterInterval = (int)(textSize.Width / stXPS.Length);
                                Color[] clColors = new Color[] { Color.Red, Color.Blue, Color.Green };

                                for (short i = 0; i < stXPS.Length; i++)
                                {
                                    e.Graphics.DrawString(stXPS.Substring(i, 1), bb, new SolidBrush(clColors[i]), rcXPSLetters);
                                    rcXPSLetters.X += letterInterval;
                                }
                            }
                        }
                    }
                }

                // Selected nodes fill the text area with the highlight color. The focus rectangle
                // is drawn one pixel smaller so its right and bottom edges stay inside that area.
                if ((e.State & TreeNodeStates.Selected) != 0)
                {
                    e.Graphics.FillRectangle(new SolidBrush(SystemColors.Highlight), rcText);
                    e.Graphics.DrawString(e.Node.Text, nodeFont, new SolidBrush(SystemColors.HighlightText), rcText, stringFmt);
                    if ((e.State & TreeNodeStates.Focused) != 0)
                    {
                        pen.Width = 1;
                        pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                        Rectangle rct = rcText;
                        rct.Size = new Size(rct.Width - 1, rct.Height - 1);
                        e.Graphics.DrawRectangle(pen, rct);
                    }
                }
                else
                {
                    e.Graphics.FillRectangle(new SolidBrush(e.Node.BackColor), rcText);
                    e.Graphics.DrawString(e.Node.Text, nodeFont, new SolidBrush(this.ForeColor), rcText, stringFmt);
                }
            }
            catch
            {
                // Any drawing failure falls back to default drawing of the node; the pen is
                // released either way.
                e.DrawDefault = true;
            }
            finally
            {
                if (pen != null) pen.Dispose();
            }
        }

        protected void treeView_OnMouseDown(object sender, MouseEventArgs e)
        {
            // Records whether the press landed in a check box, for treeView_OnMouseUp to test.
            ClickToCheck = isClickToCheck(this.GetNodeAt(e.X, e.Y), e.X, e.Y);
        }

        protected bool isClickToCheck(TreeNode node, int X, int Y)
        {
            if (node is CheckedTreeNode)
            {
                // This must match the box geometry in OnDrawNode. For bounds at (20, 0) with
                // height 16, the box is 11x11 at (22, 2), and X from 22 to 33 and Y from 2 to 13
                // count, edges included.
                Rectangle rcCheck = new Rectangle(node.Bounds.Location, new Size(node.Bounds.Height, node.Bounds.Height));

                rcCheck.Size = new Size(rcCheck.Width - 1, rcCheck.Height - 1);
                rcCheck = Rectangle.Inflate(rcCheck, -2, -2);

                return X >= rcCheck.Left && X <= rcCheck.Left + rcCheck.Width && Y >= rcCheck.Top && Y <= rcCheck.Top + rcCheck.Height;
            }
            return false;
        }

        protected virtual void treeView_OnMouseUp(object sender, MouseEventArgs e)
        {
            TreeNode n = this.GetNodeAt(e.X, e.Y);
            // Acts only when a press was recorded inside a box and a left-button release also
            // falls inside the box of the node under the pointer.
            if (!ClickToCheck || e.Button != MouseButtons.Left)
                return;
            if (isClickToCheck(n, e.X, e.Y))
            {
                bool isRB = false;
                DocumentTreeNode dn = n as DocumentTreeNode;
                if (dn != null)
                {
                    isRB = dn.isRadioButton;
                    // Clicking an unticked variant in a group first unticks the group's currently
                    // ticked variant, so at most one variant per group stays ticked.
                    if (dn.isRadioButton && n.Checked == false && dn.Parent is MainDocumentTreeNode)
                    {
                        foreach (TreeNode n1 in dn.Parent.Nodes)
                        {
                            if (n != n1 && n1 is DocumentTreeNode && ((DocumentTreeNode)n1).isRadioButton && n1.Checked == true)
                            {
                                n1.Checked = false;
                                // When the group itself is unticked, the old variant is cleared
                                // without notifying changeState or touching highlighting.
                                if (dn.Parent.Checked == false) break;
                                if (changeState != null)
                                    changeState(n1 as DocumentTreeNode);
                                // The clicked node is still unticked at this point, so false is
                                // passed for the old variant's area and layout.
                                Highlight.highlightDocument(((CommonDocumentTreeNode)n1).Area, ((CommonDocumentTreeNode)n1).LayoutId, n.Checked, viewControl);
                                break;
                            }
                        }
                        // The clicked variant is then ticked and made the group's main node.
                        n.Checked = true;
                        ((MainDocumentTreeNode)n.Parent).ChangeMainNode((DocumentTreeNode)n);
                    }
                }
                if (!isRB)
                    dn.state = (StateDTN)((int)dn.state + 1);
                // Listeners and highlighting are updated on every plain check click, but for a
                // variant only when it ends up ticked inside a ticked group.
                if (!isRB || (isRB && n.Checked && dn.Parent.Checked))
                {                    
                    if (changeState != null)
                        changeState(n as DocumentTreeNode);                    
                    Highlight.highlightDocument(((CommonDocumentTreeNode)n).Area, ((CommonDocumentTreeNode)n).LayoutId, n.Checked, viewControl);
                    viewControl.Invalidate();
                }
                // Raised after every hit on a box, even when nothing changed, such as a click on
                // an already ticked variant.
                OnAfterChecked();
            }
        }
        
        /// <summary>Обновление имен</summary>
        /// <param name="_documentTreeNode">Объект класса DocumentTreeNode.</param>
        protected void UpdateNames(DocumentTreeNode _documentTreeNode)
        {
            // Walks forward through the following siblings and stops at the first one that is not
            // a DocumentTreeNode, or at the end.
            for (DocumentTreeNode s = _documentTreeNode; s != null; s = s.NextNode as DocumentTreeNode)
                s.UpdateName();
        }

        /// <summary>Подсчет документов на печать</summary>
        /// <param name="_layoutTreeNode">Объект класса LayoutTreeNode.</param>
        /// <returns>Количество.</returns>
        public int CountPrintDocuments(LayoutTreeNode _layoutTreeNode)
        {
            int count = 0;
            if (_layoutTreeNode != null)
            {
                // Counts only ticked DocumentTreeNode direct children; a null layout gives 0.
                foreach (TreeNode n in _layoutTreeNode.Nodes)
                {
                    if (n is DocumentTreeNode && n.Checked)
                        count++;
                }
            }

            return count;
        }

        public bool HaveToPrintNodes(TreeNode _layoutNode)
        {
            if (_layoutNode != null)
            {
                // Same test as CountPrintDocuments, but it stops at the first match.
                foreach (TreeNode n in _layoutNode.Nodes)
                {
                    if (n is DocumentTreeNode && n.Checked)
                        return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Empty hook handed to the printing object in PrintXPS; derived views can override it.
        /// </summary>
        protected virtual void onDocumentPrint(System.Drawing.Printing.PrintDocument prDoc)
        {
        }

        /// <summary>Печать выбранных документов в формате XPS.</summary>
        /// <param name="_layoutNode">Выбранный шаблон как структурная единица для печати.</param>
        /// <param name="_preview">Режим предварительного просмотра.</param>
        /// <param name="_autoGenerateXPSNames">Режим автоматической генерации имен файлов документов.</param>
        /// <param name="_clearXPS">Режим удаления существующих файлов.</param>
        public void PrintXPS(TreeNode _layoutNode, bool _preview, bool _autoGenerateXPSNames, bool _clearXPS, string _targetDir = null, List<string> _printFiles = null, bool _isVector = true, TeighaUtils.Printing _printProcess = null)
        {
            //Назначаем папку, куда сохранять файлы
            string fileDir = "";
            
            // With no database ancestor, nothing is printed.
            DatabaseTreeNode dbTreeNode = treeView_findDatabaseNode(_layoutNode) as DatabaseTreeNode;
            if (dbTreeNode == null)
                return;

            if (_autoGenerateXPSNames)
            {
                if (_targetDir == null)
                    fileDir = System.IO.Path.GetDirectoryName(dbTreeNode.FileName); // сохраняем в каталоге где сидит исходное СПДС...
                else
                    fileDir = _targetDir;
                
                if (_clearXPS)
                {
                    // Removes every .xps and .xps.ini file in the target folder, matching names
                    // without regard to case. The read-only flag is cleared first because
                    // File.Delete fails on read-only files.
                    foreach (string fName in System.IO.Directory.GetFiles(fileDir))
                    {
                        string fileExt = System.IO.Path.GetExtension(fName).ToLowerInvariant();
                        if (fName.EndsWith(".xps", StringComparison.InvariantCultureIgnoreCase) || fName.EndsWith(".xps.ini", StringComparison.InvariantCultureIgnoreCase))
                        {
                            System.IO.FileAttributes attributes = System.IO.File.GetAttributes(fName);
                            if (attributes.HasFlag(System.IO.FileAttributes.ReadOnly))
                            {
                                System.IO.File.SetAttributes(fName, attributes & ~System.IO.FileAttributes.ReadOnly);
                            }
                            System.IO.File.Delete(fName);
                        }
                    }
                }
            }
            // A caller-supplied printing object is reused and left for the caller to clear; one
            // created here is cleared at the end.
            TeighaUtils.Printing pr = _printProcess;
            if (_printProcess == null)
                pr = new TeighaUtils.Printing();
            pr.onDocumentPrint = onDocumentPrint;

            foreach (TreeNode n in _layoutNode.Nodes)
            {
                
                TreeNode nn = n;

                // Only ticked document nodes print. A group node is replaced by its RBDocumentNode
                // for stamps and area, while the color choice still comes from the group's own
                // state.
                if (nn is DocumentTreeNode && n.Checked)
                {
                    string strNumber = "", strList = "";
                    System.Text.StringBuilder stampInfo = new System.Text.StringBuilder();
                    
                    if (nn is MainDocumentTreeNode)
                    {
                        nn = ((MainDocumentTreeNode)nn).RBDocumentNode;
                    }
                    
                    // Each child must be a StampTreeNode. Every field is written as name=value
                    // with line breaks turned into spaces. The designation field supplies the file
                    // number, and the sheet field is used only if it parses as an integer.
                    foreach (StampTreeNode sn in nn.Nodes)
                    {
                        stampInfo.AppendFormat("{0}={1}", sn.StampName, sn.StampValue.Replace(Environment.NewLine, " "));
                        stampInfo.AppendLine("");
                        if (sn.StampName == "Обозначение документа")
                        {
                            strNumber = sn.StampValue;
                        }
                        else if (sn.StampName == "Лист" && int.TryParse(sn.StampValue, out int result))
                        {
                            strList = sn.StampValue;
                        }
                    }

                    string outFile = "";
                    bool doSave = true;
                     
                    strNumber = System.Text.RegularExpressions.Regex.Replace(strNumber, "[\\\\<>:,\"/\\|\\?\\*]", "_"); //Символы недопустимые в имени файла в Windows

                    if (_autoGenerateXPSNames)
                    {                        
                        // Names are number.xps or number_sheet.xps, such as "A-1_3.xps". If that
                        // name is taken, "__2", "__3" and so on are tried until one is free,
                        // giving for example "A-1_3__2.xps".
                        outFile = System.IO.Path.Combine(fileDir, string.IsNullOrEmpty(strList) ? strNumber + ".xps" : strNumber + "_" + strList + ".xps");
                        if (System.IO.File.Exists(outFile))
                        {
                            int num = 2;
                            do
                            {
                                outFile = System.IO.Path.Combine(fileDir, string.IsNullOrEmpty(strList) ? strNumber + "__" + num.ToString() + ".xps" : strNumber + "_" + strList + "__" + num.ToString() + ".xps");

                                num++;
                            } while (System.IO.File.Exists(outFile));
                        }
                    }
                    else
                    {
                        // Otherwise the user picks each file, starting from the same suggested
                        // name; cancelling skips just that document.
                        var dlg = new SaveFileDialog();
                        dlg.FileName = string.IsNullOrEmpty(strList) ? strNumber : strNumber + "_" + strList;
                        dlg.Filter = "Документы XPS|*.xps";
                        dlg.AddExtension = true;
                        doSave = (dlg.ShowDialog() == DialogResult.OK);
                        if (doSave)
                            outFile = dlg.FileName;
                    }

                    // The layout id comes from the layout node, and the area and scale from the
                    // chosen document. On success the path is added to _printFiles, and the stamp
                    // text is written beside the output file with ".ini" appended to its name.
                    if (doSave)
                        if (pr.Print(dbTreeNode.tempFileName, ((CommonDocumentTreeNode)_layoutNode).LayoutId, ((CommonDocumentTreeNode)nn).Area, ((DocumentTreeNode)nn).StampScale, _preview, outFile, ((DocumentTreeNode)n).state == StateDTN.CheckedColor, "Microsoft XPS Document Writer", _isVector, true))
                        {
                            if (_printFiles != null)
                            {
                                _printFiles.Add(outFile);
                            }
                            System.IO.StreamWriter outFile_stream = new System.IO.StreamWriter(outFile + ".ini");
                            outFile_stream.WriteLine(stampInfo.ToString());
                            outFile_stream.Close();
                        }
                    
                }
            }
            if (_printProcess == null)
                pr.ClearPrintView();
        }
    }
}
