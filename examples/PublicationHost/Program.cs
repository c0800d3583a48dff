// The host's part for the publication plug-in (004): an in-memory host with a project folder of
// drawings loads the plug-in by MEF from its built assembly, asks it for its context-menu items for
// the folder and runs the items named on the command line, one after the other.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using InMemoryHost;

static class Program
{
    static int Main(string[] args)
    {
        string here = AppDomain.CurrentDomain.BaseDirectory;
        string storage = Path.Combine(Path.GetTempPath(), "publication-host-storage");
        if (Directory.Exists(storage))
            Directory.Delete(storage, true);
        foreach (string file in Directory.GetFiles(Path.Combine(here, "Project"), "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(storage, file.Substring(here.Length));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }

        var host = new Host(storage);
        var r = host.Repository;
        HostType file_ = r.AddType("File"), folder = r.AddType("Project_folder"), project = r.AddType("Project");
        HostType document = r.AddType("Document", "name", "code", "sheet_number", "document_type");
        HostType section = r.AddType("Section", "name", "code"), subsection = r.AddType("Subsection", "name", "code");
        r.AddType("SAPublicationSettings");
        document.DisplayAttribute = "name";
        project.Children.AddRange(new[] { folder.Id, file_.Id, section.Id });
        folder.Children.AddRange(new[] { folder.Id, file_.Id });
        section.Children.AddRange(new[] { subsection.Id, document.Id });
        subsection.Children.Add(document.Id);
        var projectObject = r.Add(r.Root, project, "Project");
        r.AddStorageContent(projectObject, folder, file_);
        r.Add(projectObject, section, "Architecture", new Dictionary<string, object> { { "name", "Architecture" }, { "code", "AR" } });

        host.LoadPlugins(Path.Combine(here, "PilotIcePlugin.dll"));
        string selection = Path.Combine(storage, "Project", "Drawings");
        foreach (string name in args.DefaultIfEmpty(""))
        {
            var items = host.ContextMenu(host.Select(selection));
            Console.WriteLine("Menu for " + selection + ":");
            items.ForEach(i => Console.WriteLine("  " + i.Name + "  (" + i.Header + ")"));
            var item = items.FirstOrDefault(i => i.Name == name);
            if (item == null)
            {
                Console.Error.WriteLine("usage: PublicationHost.exe ITEM [ITEM...]  (names above)");
                return 1;
            }
            host.Click(item);
            while (Application.OpenForms.Count > 0)
                Thread.Sleep(200);
        }
        foreach (var obj in r.GetChildren(r.Root.Id).Where(o => o != projectObject).Concat(r.GetChildren(projectObject.Id)))
            Console.WriteLine(obj.Type.Name + " " + obj.DisplayName + ": " + string.Join(", ", obj.Attributes.Select(a => a.Key + "=" + a.Value)));
        host.Unload();
        return 0;
    }
}
