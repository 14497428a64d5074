// The example host standing in for Revit (a CAD host program, not rebuilt here); it does Revit's
// part and no more. It reads the add-in manifests (*.addin) of the per-user Revit Addins folder of
// the version given as first argument (default 2020), creates each Type="Application" add-in's
// FullClassName from its Assembly and calls OnStartup, then shows the sample project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.UI;

namespace RevitHost
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var version = args.Length > 0 ? args[0] : "2020";
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", "Addins", version);
            var controlled = new UIControlledApplication();
            var started = new List<IExternalApplication>();
            var manifests = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.addin") : new string[0];
            Console.WriteLine(manifests.Length + " add-in manifest(s) in " + folder);
            var addinFolders = new List<string>();
            // An add-in's own dependencies, also those asked for by name (e.g. a resource reader), come from its folder.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                foreach (var dir in addinFolders)
                {
                    var dll = Path.Combine(dir, new AssemblyName(e.Name).Name + ".dll");
                    if (File.Exists(dll)) return Assembly.LoadFrom(dll);
                }
                return null;
            };
            foreach (var manifest in manifests)
                foreach (var addin in XDocument.Load(manifest).Root.Elements("AddIn"))
                {
                    if ((string)addin.Attribute("Type") != "Application") continue;
                    var path = Path.Combine(folder, ((string)addin.Element("Assembly") ?? "").Trim()); // relative to the manifest
                    var className = ((string)addin.Element("FullClassName") ?? "").Trim();
                    addinFolders.Add(Path.GetDirectoryName(path));
                    try
                    {
                        var app = (IExternalApplication)Assembly.LoadFrom(path).CreateInstance(className)
                            ?? throw new TypeLoadException(className + " is not in " + path);
                        var result = app.OnStartup(controlled);
                        Console.WriteLine("Loaded " + className + " from " + path + ", OnStartup: " + result);
                        if (result == Result.Succeeded) started.Add(app);
                    }
                    catch (Exception ex) { Console.Error.WriteLine("Could not start " + className + " from " + path + ": " + ex); }
                }
            foreach (var panel in controlled.GetRibbonPanels())
                Console.WriteLine("Ribbon panel " + panel.Name + ": " + panel.GetItems().Count + " buttons");

            TaskDialog.Shown = (title, text) => MessageBox.Show(text, title);
            var uiapp = new UIApplication(SampleProject.Create());
            Application.Run(new HostForm(uiapp, controlled));
            foreach (var app in started) app.OnShutdown(controlled);
        }
    }
}
