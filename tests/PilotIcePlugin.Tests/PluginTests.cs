/*
 * Loads the plug-in into TestHost and checks what the host sees. The tests cover the licence taken
 * and released, and which context-menu items appear for files and folders depending on the
 * settings object. They also cover the settings dialog and the whole publish flow, from the file
 * tree window to documents created in the repository. Further tests call ReadProjectCommand,
 * CommandSaveDocumentInPlugin and CommandFindDocument directly against the repository.
 * LaterRepository holds back reads, so the find command's answers arrive only when the test runs
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonPlugin;
using LogicPlugin;
using RecognizeInterface;
using RecognizeLib;
using Tests.Shared;
using Xunit;

namespace PilotIcePlugin.Tests
{
    /// <summary>The plug-in as its host runs it: composed by MEF, asked for menu items, clicked.</summary>
    public class PluginTests
    {
        /// <summary>
        /// The names of the three menu items as MenuNames reports them.
        /// </summary>
        const string Publish = "CreatePublicationItemName", Settings = "SettingsPublicationItemName", Absent = "SettingsSAPAbsentItemName";

        [Fact]
        public void Composes_as_data_plugin_and_storage_menu_takes_its_licence_and_creates_its_settings_object()
        {
            using (var t = new TestHost(new string[0]))
            {
                // The one plug-in composed is also the only context-menu provider.
                Assert.Same(t.Host.Plugins.Single(), t.Host.ContextMenus.Single());
                // Composing requests exactly one licence, 611, and Unload releases that same one.
                Assert.Equal(new[] { 611 }, t.Host.LicenseManager.Requested);
                Assert.NotNull(t.SettingsObject);
            }
        }

        [Fact]
        public void Unload_releases_the_licence()
        {
            using (var t = new TestHost(new string[0]))
            {
                t.Host.Unload();
                Assert.Equal(new[] { 611 }, t.Host.LicenseManager.Released);
            }
        }

        [Fact]
        public void Menu_items_for_drawings_and_for_a_folder()
        {
            using (var t = new TestHost(TestHost.SettingValues))
            {
                var expected = new[] { Publish, Settings };
                // Two drawings and the drawings folder both offer publishing and settings, while a
                // plain text file added to storage offers nothing.
                Assert.Equal(expected, t.MenuNames(Path.Combine(t.DrawingsPath, "A-01.dwg"), Path.Combine(t.DrawingsPath, "A-02.dwg")));
                Assert.Equal(expected, t.MenuNames(t.DrawingsPath));
                File.WriteAllText(Path.Combine(t.Storage, "Project", "notes.txt"), "");
                t.Repository.AddStorageContent(t.ProjectObject, t.Folder, t.File);
                Assert.Empty(t.MenuNames(Path.Combine(t.Storage, "Project", "notes.txt")));
            }
        }

        [Fact]
        public void Menu_without_filled_settings_offers_only_the_settings()
        {
            // With an empty array of setting values the settings object exists but is unfilled, so
            // only the settings item is offered.
            using (var t = new TestHost(new string[0]))
                Assert.Equal(new[] { Settings }, t.MenuNames(t.DrawingsPath));
        }

        [Fact]
        public void Menu_without_the_settings_type_says_it_is_absent()
        {
            // Passing null leaves the host without the settings type, so no settings object is
            // made and the menu says it is absent.
            using (var t = new TestHost(null))
            {
                Assert.Equal(new[] { Absent }, t.MenuNames(t.DrawingsPath));
                Assert.Null(t.SettingsObject);
            }
        }

        [Fact]
        public void Settings_filled_by_default_names_are_saved_and_read_back()
        {
            using (var t = new TestHost(new string[0]))
            {
                // Click opens the dialog the menu item shows and returns it; its buttons are
                // pressed on the form's own thread through Invoke.
                var form = t.Click<FormSAPSettings>(Settings, t.DrawingsPath);
                form.Invoke((MethodInvoker)(() =>
                {
                    ((Button)form.Controls.Find("buttonAutoFill", true).Single()).PerformClick();
                    ((Button)form.Controls.Find("buttonClose", true).Single()).PerformClick();
                }));
                // Autofill stores one attribute per expected setting, compared as key=value
                // strings in any order.
                Assert.Equal(TestHost.SettingValues.OrderBy(s => s), t.SettingsObject.Attributes.Select(a => a.Key + "=" + a.Value).OrderBy(s => s));

                // Once the settings are filled and the plug-ins are loaded again, the menu offers
                // publishing as well.
                t.Host.LoadPlugins(typeof(ModifyObjectsPlugin).Assembly.Location);
                Assert.Equal(new[] { Publish, Settings }, t.MenuNames(t.DrawingsPath));
            }
        }

        /// <summary>
        /// Publish opens the window over the folder's drawings, their documents as an earlier
        /// session recognised them, checked; pressing "Опубликовать" prints each one and creates
        /// it in its section, with its attributes, its print as its file and a link to its drawing.
        /// </summary>
        [Fact]
        public void Publish_prints_the_checked_documents_and_creates_them_linked_to_their_drawings()
        {
            // LoopbackPrinter is started with an A3 format before anything is printed.
            LoopbackPrinter.Start(Tuple.Create("A3", 1654, 1169));
            using (var t = new TestHost(TestHost.SettingValues))
            {
                var drawings = t.Repository.GetChildren(t.Drawings.Id);
                SaveResults(t, drawings[0], "12-01-АР");
                SaveResults(t, drawings[1], "12-02-АР");
                var form = t.Click<fileTreeForm>(Publish, t.DrawingsPath);
                var tree = (TreeView)form.Controls.Find("fileTreeView", true).Single();
                var publish = form.Controls.OfType<ToolStrip>().SelectMany(s => s.Items.Find("tbPublication", true)).Single();
                // The tree fills in the background: WaitFor polls on the form's thread until the
                // publish button is enabled, then lists each document as file, name and check
                // state.
                var listed = TestHost.WaitFor(() => (string[])form.Invoke(() => publish.Enabled ? Documents(tree.Nodes).ToArray() : null));
                Assert.Equal(new[] { "A-01.dwg: 12-01-АР [Лист - 1] True", "A-02.dwg: 12-02-АР [Лист - 1] True" }, listed);

                form.Invoke((MethodInvoker)publish.PerformClick);
                // Publishing ends with a modal Информация message box, which is waited for with a
                // limit of 60 and then closed.
                var answer = TestHost.WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal), 60);
                Assert.Equal("Информация", answer.Text);
                answer.Invoke((MethodInvoker)answer.Close);
                // Each created document carries its code, sheet, type, a non-empty print file
                // named tmpN.xps and one relation to its drawing; the lines are sorted before they
                // are compared.
                Assert.Equal(new[] { "12-01-АР 1 Рабочий чертеж tmp1.xps A-01.dwg", "12-02-АР 1 Рабочий чертеж tmp2.xps A-02.dwg" },
                    t.Repository.GetChildren(t.SectionObject.Id).Select(d => string.Join(" ", d.Attributes["code"], d.Attributes["sheet_number"], d.Attributes["document_type"],
                        d.Files.Cast<InMemoryHost.HostFile>().Single(f => f.Body.Length > 0).Name, t.Repository.Get(d.Relations.Single().TargetId).DisplayName)).OrderBy(d => d));
            }
        }

        static IEnumerable<string> Documents(TreeNodeCollection nodes)
        {
            // The recursion stops at document nodes, whose grandparent is the file node above the
            // layout.
            return nodes.Cast<TreeNode>().SelectMany(n => n is DocumentTreeNode ? new[] { n.Parent.Parent.Text + ": " + n.Text + " " + n.Checked } : Documents(n.Nodes));
        }

        /// <summary>Gives the drawing the recognition results of an earlier session: one checked sheet of the code, in the section.</summary>
        static void SaveResults(TestHost t, InMemoryHost.HostObject drawing, string code)
        {
            var file = new PluginFileTreeNode();
            var layout = new LayoutTreeNode(1, "Model");
            layout.AddDocumentArea(1, new AreaInfo(0, 420, 0, 297), true);
            file.Nodes.Add(layout);
            var document = new Plugin2DocumentTreeNode(DocumentTreeNode.EvalName(code, "1"), 1, new AreaInfo(0, 420, 0, 297), 1, 1, 0, 0) { state = StateDTN.CheckedColor };
            PluginTreeBuilder.FillDocument("Обозначение документа", code, document.pluginDocument);
            PluginTreeBuilder.FillDocument("Лист", "1", document.pluginDocument);
            document.pluginDocument.Section = "Architecture";
            layout.Nodes.Add(document);
            // The serialised tree goes into the drawing's SAP_RecognizedSettings attribute and is
            // applied, where the publish window finds the earlier results.
            t.Host.Modifier.Edit(drawing).SetAttribute("SAP_RecognizedSettings", new FileSerializeNode(file).Serialize());
            t.Host.Modifier.Apply();
        }

        [Fact]
        public void Walk_up_to_the_project_finds_it_or_stops_at_the_root()
        {
            using (var t = new TestHost(TestHost.SettingValues))
            {
                var found = new PilotIcePluginCreateParam { repository = t.Repository, checkFolder = "Project" };
                // Walking up from the drawings folder finds the project, and it becomes both
                // projectGuid and topFolderGuid.
                new ReadProjectCommand(found, t.Drawings.Id);
                Assert.Equal(t.ProjectObject.Id, found.projectGuid);
                Assert.Equal(t.ProjectObject.Id, found.topFolderGuid);

                var loose = t.Repository.Add(t.Repository.Root, t.Folder, "Loose");
                var notFound = new PilotIcePluginCreateParam { repository = t.Repository, checkFolder = "Loose" };
                // Walking up from a folder under Loose reaches the root without a match, so
                // projectGuid stays empty and projectName null.
                new ReadProjectCommand(notFound, t.Repository.Add(loose, t.Folder, "Sub").Id);
                Assert.Equal(Guid.Empty, notFound.projectGuid);
                Assert.Null(notFound.projectName);
            }
        }
    
        [Fact]
        public void Export_creates_the_document_in_its_section_then_updates_the_one_it_names()
        {
            using (var t = new TestHost(TestHost.SettingValues))
            {
                var document = new PluginDocument { Section = "Architecture", FilePath = Path.Combine(t.Storage, "tmp1.xps") };
                PluginTreeBuilder.FillDocument("Обозначение документа", "12-01-АР", document);
                PluginTreeBuilder.FillDocument("Лист", "3", document);
                var param = new PilotIcePluginCreateParam { repository = t.Repository, modifier = t.Host.Modifier, projectGuid = t.ProjectObject.Id };
                // error starts non-null, so a null error afterwards proves the callback ran and
                // reported success.
                Exception error = new Exception("not exported");
                OnExported done = (e, n) => error = e;

                File.WriteAllText(document.FilePath, "first");
                // The first export creates the document under the section folder and writes its
                // id, in N format, into ProductID.
                new CommandSaveDocumentInPlugin(param, new PluginDocumentTreeNode { DBItem = document }, done);
                Assert.Null(error);
                var created = t.Repository.GetChildren(t.SectionObject.Id).Single();
                Assert.Equal(created.Id.ToString("N"), document.ProductID);
                Assert.Equal("12-01-АР", created.Attributes["code"]);
                Assert.Equal(3, created.Attributes["sheet_number"]);
                Assert.Equal("Рабочий чертеж", created.Attributes["document_type"]);
                Assert.Equal("tmp1.xps", created.Files.Single().Name);

                File.WriteAllText(document.FilePath, "second");
                // An unrelated document added to the section must not be taken for the one
                // ProductID names.
                t.Repository.Add(t.SectionObject, t.Document, "other");
                // With ProductID set, the export updates that document: the old content goes into
                // a snapshot and the new content becomes the current file.
                new CommandSaveDocumentInPlugin(param, new PluginDocumentTreeNode { DBItem = document }, done);
                Assert.Null(error);
                var updated = t.Repository.Get(created.Id);
                Assert.Equal(2, t.Repository.GetChildren(t.SectionObject.Id).Count);
                Assert.Equal("first", System.Text.Encoding.UTF8.GetString(((InMemoryHost.HostFile)updated.Snapshots.Single().Single()).Body));
                Assert.Equal("second", System.Text.Encoding.UTF8.GetString(((InMemoryHost.HostFile)updated.Files.Single()).Body));
            }
        }

        /// <summary>The document the export names was deleted in the host since: it is created again in its section.</summary>
        [Fact]
        public void Export_creates_the_document_again_when_the_one_it_names_was_deleted()
        {
            using (var t = new TestHost(TestHost.SettingValues))
            {
                var deleted = t.Repository.Add(t.SectionObject, t.Document, "deleted");
                // A document in the recycle bin is treated as gone: the export creates a new one
                // in the section and rewrites ProductID to it.
                deleted.State = Ascon.Pilot.SDK.ObjectState.InRecycleBin;
                var document = new PluginDocument { Section = "Architecture", FilePath = Path.Combine(t.Storage, "tmp1.xps"), ProductID = deleted.Id.ToString("N") };
                PluginTreeBuilder.FillDocument("Обозначение документа", "12-01-АР", document);
                File.WriteAllText(document.FilePath, "first");
                Exception error = new Exception("not exported");
                new CommandSaveDocumentInPlugin(new PilotIcePluginCreateParam { repository = t.Repository, modifier = t.Host.Modifier, projectGuid = t.ProjectObject.Id },
                    new PluginDocumentTreeNode { DBItem = document }, (e, n) => error = e);
                Assert.Null(error);
                var created = t.Repository.GetChildren(t.SectionObject.Id).Single(d => d != deleted);
                Assert.Equal(created.Id.ToString("N"), document.ProductID);
                Assert.Equal("12-01-АР", created.Attributes["code"]);
            }
        }

        /// <summary>
        /// With the host answering reads later, as the real one does, a document in a section is
        /// reported found once, and not first as missing.
        /// </summary>
        [Fact]
        public void Find_reports_a_document_in_a_section_once_when_reads_answer_later()
        {
            using (var t = new TestHost(TestHost.SettingValues))
            {
                t.Repository.Add(t.SectionObject, t.Document, null, new Dictionary<string, object> { { "name", "План 1 этажа" }, { "code", "12-01-АР" } });
                var later = new LaterRepository(t.Repository);
                var reports = new List<string>();
                // The callback gets null fields when nothing is found; with reads held back, it
                // must still be called once, with the name field, and not first with null.
                new CommandFindDocument(new PilotIcePluginCreateParam { repository = later, projectGuid = t.ProjectObject.Id }, "document", "12-01-АР",
                    (d, fields) => reports.Add(fields == null ? "not found" : fields["Наименование документа"]));
                later.Answer();
                Assert.Equal(new[] { "План 1 этажа" }, reports);
            }
        }

        /// <summary>The host's repository, each read answered only when Answer runs.</summary>
        class LaterRepository : Ascon.Pilot.SDK.IObjectsRepository, IObservable<Ascon.Pilot.SDK.IDataObject>, IDisposable
        {
            readonly InMemoryHost.Repository repository;
            readonly Queue<Action> reads = new Queue<Action>();
            IObservable<Ascon.Pilot.SDK.IDataObject> subscribed;

            public LaterRepository(InMemoryHost.Repository repository) { this.repository = repository; }
            public Ascon.Pilot.SDK.IType GetType(string name) { return repository.GetType(name); }
            public Ascon.Pilot.SDK.IType GetType(int id) { return repository.GetType(id); }
            public IEnumerable<Ascon.Pilot.SDK.IType> GetTypes() { return repository.GetTypes(); }
            public string GetStoragePath(Guid id) { return repository.GetStoragePath(id); }
            public IEnumerable<Ascon.Pilot.SDK.IStorageDataObject> GetStorageObjects(IEnumerable<string> paths) { return repository.GetStorageObjects(paths); }

            public IObservable<Ascon.Pilot.SDK.IDataObject> SubscribeObjects(IEnumerable<Guid> ids)
            {
                // The real subscription is kept, but this object is returned, so Subscribe below
                // can hold it back.
                subscribed = repository.SubscribeObjects(ids);
                return this;
            }

            public IDisposable Subscribe(IObserver<Ascon.Pilot.SDK.IDataObject> observer)
            {
                var read = subscribed;
                // Each call captures the subscription current at that moment and queues it, so
                // nothing reaches the observer until Answer.
                reads.Enqueue(() => read.Subscribe(observer));
                return this;
            }

            public void Dispose() { }

            public void Answer()
            {
                // Runs the queued reads in order; a read that queues another is run in the same
                // call, since Count is checked again on each pass.
                while (reads.Count > 0)
                    reads.Dequeue()();
            }
        }
    }
}
