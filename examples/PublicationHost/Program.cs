// The host's part for the publication plug-in (004): an in-memory host with a project folder of
// drawings loads the plug-in by MEF from its built assembly, asks it for its context-menu items for
// the folder and runs the items named on the command line, one after the other, each until its user
// has closed its windows. The drawings carry the recognition results an earlier session of the plug-in
// saved on them, and the machine's printer is the loopback print server of the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CommonPlugin;
using InMemoryHost;
using LogicPlugin;
using RecognizeInterface;
using RecognizeLib;
using Tests.Shared;

static class Program
{
    static int Main(string[] args)
    {
        string here = AppDomain.CurrentDomain.BaseDirectory;
        string storage = Path.Combine(Path.GetTempPath(), "publication-host-" + Guid.NewGuid().ToString("N"));
        foreach (string file in Directory.GetFiles(Path.Combine(here, "Project"), "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(storage, file.Substring(here.Length));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        LoopbackPrinter.Start(Tuple.Create("A4", 827, 1169), Tuple.Create("A3", 1169, 1654));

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
        var drawings = r.GetChildren(r.GetChildren(projectObject.Id).Single(o => o.Type == folder).Id);
        SaveResults(host, drawings[0], "12-01-АР", "План 1 этажа", new AreaInfo(0, 210, 0, 297));
        SaveResults(host, drawings[1], "12-02-АР", "Фасады", new AreaInfo(0, 297, 0, 420));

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
            Console.WriteLine("Running " + name);
            host.Click(item);
            WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.IsHandleCreated));
            while (Application.OpenForms.Count > 0)
                Thread.Sleep(200);
        }
        List(r, r.Root, "");
        host.Unload();
        Directory.Delete(storage, true);
        return 0;
    }

    /// <summary>
    /// Gives the drawing the recognition results a session of the plug-in saves on it: one checked
    /// sheet of the code and name over the area, placed in the section.
    /// </summary>
    static void SaveResults(Host host, HostObject drawing, string code, string name, AreaInfo area)
    {
        var file = new PluginFileTreeNode();
        var layout = new LayoutTreeNode(1, "Model");
        layout.AddDocumentArea(1, area, true);
        file.Nodes.Add(layout);
        var sheet = new Plugin2DocumentTreeNode(DocumentTreeNode.EvalName(code, "1"), 1, area, 1, 1, 0, 0) { state = StateDTN.CheckedColor };
        PluginTreeBuilder.FillDocument("Обозначение документа", code, sheet.pluginDocument);
        PluginTreeBuilder.FillDocument(PluginTreeBuilder.c_fieldDocumentName, name, sheet.pluginDocument);
        PluginTreeBuilder.FillDocument(PluginTreeBuilder.c_fieldDocumentPage, "1", sheet.pluginDocument);
        sheet.pluginDocument.Section = "Architecture";
        layout.Nodes.Add(sheet);
        host.Modifier.Edit(drawing).SetAttribute("SAP_RecognizedSettings", new FileSerializeNode(file).Serialize());
        host.Modifier.Apply();
    }

    static T WaitFor<T>(Func<T> probe, int seconds = 30) where T : class
    {
        for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
        {
            T value = probe();
            if (value != null)
                return value;
        }
        throw new TimeoutException();
    }

    /// <summary>The objects under the parent: type, name, attributes (long values by their length), files and links.</summary>
    static void List(Repository r, HostObject parent, string indent)
    {
        foreach (var obj in r.GetChildren(parent.Id))
        {
            Console.WriteLine(indent + obj.Type.Name + " " + obj.DisplayName + ": " + string.Join(", ", obj.Attributes.Select(a =>
                a.Key + "=" + (a.Value.ToString().Length > 40 ? "(" + a.Value.ToString().Length + " characters)" : a.Value))));
            foreach (HostFile f in obj.Files)
                Console.WriteLine(indent + "  file " + f.Name + " (" + f.Body.Length + " bytes)");
            foreach (var link in obj.Relations)
                Console.WriteLine(indent + "  link " + link.Name + " to " + r.Get(link.TargetId).DisplayName);
            List(r, obj, indent + "  ");
        }
    }
}
