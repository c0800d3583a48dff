/*
 * Sets up a temporary storage folder holding Project/Drawings with two small .dwg files, and a
 * repository whose types carry the names in SettingValues. It adds an optional settings object,
 * the project with its imported folder and one section, and then loads the plug-in into the host.
 * Tests select paths and drive the context menu, and Dispose closes open forms and deletes the
 * storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using InMemoryHost;
using Xunit;

// The plug-in's settings and type tree are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PilotIcePlugin.Tests
{
    /// <summary>
    /// The in-memory host with a project folder of two drawings, its types named as the settings'
    /// defaults, and the plug-in loaded from its assembly as the host loads it.
    /// </summary>
    public class TestHost : IDisposable
    {
        /// <summary>
        /// Each entry is "setting=value", and each value matches a type or attribute name the
        /// constructor registers.
        /// </summary>
        public static readonly string[] SettingValues =
        {
            "SAPStype_Section=Section", "SAPStype_Subsection=Subsection", "SAPStype_Project=Project", "SAPStype_Document=Document",
            "SAPStype_ProjectFolder=Project_folder", "SAPStype_File=File", "SAPSDocAttr_Name=name", "SAPSDocAttr_Code=code",
            "SAPSDocAttr_SheetNumber=sheet_number", "SAPSDocAttr_DocumentType=document_type", "SAPSSectionAttr_Name=name", "SAPSSectionAttr_Code=code"
        };

        /// <summary>
        /// Each instance gets its own folder, so hosts never share files; Dispose deletes it.
        /// </summary>
        public readonly string Storage = Path.Combine(Path.GetTempPath(), "pilotice-" + Guid.NewGuid().ToString("N"));
        public readonly Host Host;
        public readonly HostType SettingsType, Folder, File, Document, Project, Section;
        public readonly HostObject ProjectObject, Drawings, SectionObject;

        public Repository Repository => Host.Repository;
        public string DrawingsPath => Path.Combine(Storage, "Project", "Drawings");

        /// <param name="settings">null: the settings type is absent; else the settings object's attributes ("name=value").</param>
        public TestHost(string[] settings)
        {
            // The drawings are written to disk before the host is created and before
            // AddStorageContent imports the folder.
            Directory.CreateDirectory(DrawingsPath);
            foreach (string name in new[] { "A-01.dwg", "A-02.dwg" })
                System.IO.File.WriteAllText(Path.Combine(DrawingsPath, name), "AC1027 " + name);
            Host = new Host(Storage);
            var r = Host.Repository;
            File = r.AddType("File");
            Folder = r.AddType("Project_folder");
            Document = r.AddType("Document", "name", "code", "sheet_number", "document_type");
            Section = r.AddType("Section", "name", "code");
            var subsection = r.AddType("Subsection", "name", "code");
            Project = r.AddType("Project");
            Document.DisplayAttribute = "name";
            // The allowed child types: the project takes folders, files and sections, folders nest
            // and hold files, and documents sit under a section directly or under a subsection.
            Project.Children.AddRange(new[] { Folder.Id, File.Id, Section.Id });
            Folder.Children.AddRange(new[] { Folder.Id, File.Id });
            Section.Children.AddRange(new[] { subsection.Id, Document.Id });
            subsection.Children.Add(Document.Id);
            // null leaves SettingsType null, and an empty array registers the type without an
            // object. Otherwise one object named "settings" gets the attributes split at '=': only
            // the text up to a second '=' is kept as the value, and a repeated name makes
            // ToDictionary throw.
            if (settings != null)
            {
                SettingsType = r.AddType("SAPublicationSettings");
                if (settings.Length > 0)
                    r.Add(r.Root, SettingsType, "settings", settings.ToDictionary(s => s.Split('=')[0], s => (object)s.Split('=')[1]));
            }
            ProjectObject = r.Add(r.Root, Project, "Project");
            r.AddStorageContent(ProjectObject, Folder, File);
            // Single throws unless the import gave the project exactly one child, the Drawings
            // folder.
            Drawings = r.GetChildren(ProjectObject.Id).Single();
            SectionObject = r.Add(ProjectObject, Section, "Architecture", new Dictionary<string, object> { { "name", "Architecture" }, { "code", "AR" } });
            Host.LoadPlugins(typeof(ModifyObjectsPlugin).Assembly.Location);
        }

        /// <summary>
        /// This is null when the root has no settings object; two such objects make SingleOrDefault
        /// throw.
        /// </summary>
        public HostObject SettingsObject => Repository.GetChildren(Repository.Root.Id).SingleOrDefault(o => o.Type == SettingsType);

        public List<string> MenuNames(params string[] paths)
        {
            return Host.ContextMenu(Host.Select(paths)).Select(i => i.Name).ToList();
        }

        /// <summary>Clicks the item the plug-in added for the selection and waits for the window it opens.</summary>
        public T Click<T>(string item, params string[] paths) where T : Form
        {
            // Single throws if the menu lacks the item or shows it twice.
            Host.Click(Host.ContextMenu(Host.Select(paths)).Single(i => i.Name == item));
            return WaitFor(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.IsHandleCreated));
        }

        public static T WaitFor<T>(Func<T> probe, int seconds = 20) where T : class
        {
            // Probes every 100 ms until the deadline, about 200 times with the default 20 seconds.
            // With seconds of zero or less, the probe never runs and the call throws at once.
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
            {
                T value = probe();
                if (value != null)
                    return value;
            }
            throw new TimeoutException();
        }

        public void Dispose()
        {
            // The list is copied first because closing removes forms from OpenForms, and Invoke
            // runs each Close on the thread that owns the form.
            foreach (Form form in Application.OpenForms.OfType<Form>().ToList())
                form.Invoke((MethodInvoker)form.Close);
            Directory.Delete(Storage, true);
        }
    }
}
