/*
 * Installs or refreshes the Revit add-in manifest for the current user. Main first deletes the old
 * manifest from the machine-wide add-in folders. It then picks version folders under the per-user
 * add-in folder: on a first run the user chooses them in a dialog and the Excel templates are
 * copied out, otherwise only folders that already hold a manifest are kept. The manifest template
 * shipped beside the executable gets its Assembly element pointed at the DLL in that folder and is
 * saved into each chosen folder. Each step is written both to setup.log in the user profile and to
 * the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using InstallApp;
using SelectIdInExcel.AppSettingsModels;
using SelectIdInExcel.Forms;

namespace GalreTor
{
    internal class Program
    {
        public static string logRoot()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }

        private const string AssemblyName = "QtoRevitPlugin.dll";

        /// <summary>
        /// Set once when the type initializes, so every Log call appends to the same file in the
        /// user profile folder.
        /// </summary>
        public static string logFile = Path.Combine(logRoot(), "setup.log");

        private static readonly List<string> SupportVersions = new List<string> {"2017", "2018", "2019", "2020"};

        public static void Log(string msg)
        {
            // Each entry is a timestamp, a space and the message. AppendAllText creates the file
            // on first use and adds a newline after every entry.
            var logString = $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")} {msg}";
            File.AppendAllText(logFile, logString + "\n");
            Console.WriteLine(logString);
        }

        /// <summary>
        /// Only subfolders named after a supported version are checked. A manifest that cannot be
        /// deleted for lack of rights is logged and skipped; other IO exceptions escape into Main
        /// and end the run.
        /// </summary>
        private static void killOldCommon(string addinPathCommon)
        {
            if (!Directory.Exists(addinPathCommon))
            {
                Log($"no common addin folder: {addinPathCommon}");
                return;
            }
            var oldManifestDirs = Directory.GetDirectories(addinPathCommon)
                .Where(d => SupportVersions.Contains(new DirectoryInfo(d).Name))
                .Where(f => File.Exists(Path.Combine(f, "BelvezoQTO.addin")));
            foreach (var version in oldManifestDirs)
            {
                var bad = Path.Combine(version, "BelvezoQTO.addin");
                Log($"killing old belvezoQto.file. {bad}");
                try
                {
                    File.Delete(bad);
                }
                catch (UnauthorizedAccessException ex)
                {
                    Log($"can't remove {bad}: {ex.Message}");
                }
            }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            Log("\n                 Log initialized.");

            // A run started from the installer's temporary extraction folder stops before it
            // touches any folder. The test is a plain substring match on the working directory.
            if (Directory.GetCurrentDirectory().Contains("AppData\\Local\\SquirrelTemp"))
            {
                Log("bailing out because of SquirrelTemp.");
                return;
            }

            string addinPathUserProfile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                @"Autodesk\Revit\Addins");
            string addinPathCommon = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"Autodesk\Revit\Addins");

            // Manifests are written only under the per-user roaming folder; the machine-wide
            // folder is only cleaned.
            string addinPath = addinPathUserProfile;
            killOldCommon(addinPathCommon);

            Log($"addinPath root folder: {addinPath}");


            // versions is a lazy query. Each Count() and the final foreach re-read the directory,
            // and the Where and Select calls below are layered onto it.
            var versions = Directory.GetDirectories(addinPath).Where(d => SupportVersions.Contains(new DirectoryInfo(d).Name));

            Log($"found #{versions.Count()} revit-version subfolders in addinPath.");

            Log($"args.Length: {args.Length}");
            // Exactly one argument means a possible first run. Any other count, including none, is
            // handled as an update.
            bool FirstRun_NotUpdate = args.Length == 1;
            Log($"FirstRun_NotUpdate: {FirstRun_NotUpdate}");

            var surelyFirstRun = false;
            if (FirstRun_NotUpdate)
            {
                Log($"first arg: [{args[0]}]");
                surelyFirstRun = args[0] == "--squirrel-firstrun";
                Log($"surelyFirstRun: {surelyFirstRun}");

                if (surelyFirstRun)
                {
                    // The dialog gets the bare names of the version folders found. Cancelling
                    // returns before any manifest or template is written, although killOldCommon
                    // has already run.
                    using (var form = new FrmBelveZoQto(versions.Select(d=> new DirectoryInfo(d).Name).ToList()))
                    {
                        var res = form.ShowDialog();
                        if (res != DialogResult.OK)
                        {
                            Log("user said NO to update.");
                            return;
                        }
                        Log("user said YES to update.");

                        var selectedVersions = form.Res;
                        Log("limiting the directories-selection to those the user selected.");
                        // form.Res holds folder names, so each is joined back onto addinPath to
                        // give a full path.
                        versions = selectedVersions.Select(v => Path.Combine(addinPath, v));
                    }
                    Log("installing revit excel templates during FIRST-RUN");
                    AddTemplates();
                }
                else
                {
                    // Otherwise only folders that already hold the manifest are rewritten, so an
                    // update never adds the add-in to a version that lacked it.
                    versions = versions.Where(f => File.Exists(Path.Combine(f, "BelvezoQTO.addin")));
                    Log($"sort-of-update. set directories-selection to the existing ones containing BelvezoQTO.addin. #{versions.Count()}");
                }
            } 
            else
            {
                versions = versions.Where(f => File.Exists(Path.Combine(f, "BelvezoQTO.addin")));
                Log($"OUTER sort-of-update. set directories-selection to the existing ones containing BelvezoQTO.addin. #{versions.Count()}");
            }

            //the dll-path
            var curAssemblyPath = Path.GetDirectoryName(Assembly.GetAssembly(typeof(Parameter)).Location);
            Log($"cur assembly path: {curAssemblyPath} (FOR TEMPLATE)");
            // Path.GetDirectoryName returns null for a root path; the run then ends without
            // writing any manifest.
            if (curAssemblyPath == null)
            {
                Log("bailing out on empty path.");
                return;
            }

            // The manifest template is read from an AddinFile subfolder next to the assembly that
            // defines Parameter. XDocument.Load throws if the file is missing.
            var addinTemplatePath =
                Path.Combine(
                    curAssemblyPath,
                    @"AddinFile\BelvezoQTO.addin");
            Log($"addinTemplatePath: {addinTemplatePath}");
            var addinTemplate = XDocument.Load(addinTemplatePath);
            if (addinTemplate != null)
            {
                Log(".addin-template found.");
                var assemblyPath = Path.Combine(curAssemblyPath, AssemblyName);
                Log($"assemblyPath: {assemblyPath} (will be set in the addin.)");
                // XPathSelectElement rewrites only the first matching Assembly element, so the
                // saved manifest points Revit at the DLL installed next to this program.
                addinTemplate.XPathSelectElement("RevitAddIns/AddIn/Assembly").Value = assemblyPath;
            }
            else
                Log("error - no .addin-template found here!- cant set addin assembly path!");

            // The same XDocument is saved into each chosen folder, replacing any manifest already
            // there.
            foreach (var version in versions)
            {
                Log($"string updated .addin template at {version}");
                addinTemplate.Save(Path.Combine(version, "BelvezoQTO.addin"));
                
            }

            // The confirmation dialog appears only on a first run chosen through the dialog.
            if (FirstRun_NotUpdate)
                if (surelyFirstRun)
                {
                    var installSuccess = new FrmMessageDialog("BelvezoQTO has been installed!\r\n\r\nThanks for choosing BelvezoQTO.", "OK");
                    installSuccess.ShowDialog();
                }
        }

        /// <summary>
        /// Templates go to a fixed folder under My Documents; AddTemplates writes here.
        /// </summary>
        public static string getTemplatesPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @"BelvezoQTO\Templates");
        }

        /// <summary>
        /// Copies the embedded Default template to testTest.xltx and logs the size. File.Create
        /// does not create folders, so the templates folder must already exist.
        /// </summary>
        private static void testAssemblyResource()
        {
            var resourceName = "SelectIdInExcel.Resources.Default.xltx";
            var templatesPath = getTemplatesPath();

            var defaultTemplateFile = Path.Combine(templatesPath, "testTest.xltx");

            using (Stream destination = File.Create(defaultTemplateFile))
            {
                Assembly.GetAssembly(typeof(SelectIdInExcel.Properties.Resources)).GetManifestResourceStream(resourceName).CopyTo(destination);
            }
            Log($"test size: {(new FileInfo(defaultTemplateFile)).Length}");
        }

        /// <summary>
        /// Creates the templates folder if needed, then copies each of three embedded templates
        /// only when no file of that name exists, so a template the user has edited survives a
        /// reinstall. The resource names follow the default namespace, then the folder, then the
        /// file name.
        /// </summary>
        private static void AddTemplates()
        {
            var resourceName = "SelectIdInExcel.Resources.Default.xltx";
            var templatesPath = getTemplatesPath();

            Log("xl template path:" + templatesPath);
            var templatesPathExists = Directory.Exists(templatesPath);
            if (!templatesPathExists)
            {
                Log($"template path exists? {(templatesPathExists)}");
                Directory.CreateDirectory(templatesPath);
            }

            if (!File.Exists(Path.Combine(templatesPath, "Default.xltx")))
            {
                var defName = Path.Combine(templatesPath, "Default.xltx");
                using (Stream destination = File.Create(defName))
                using (Stream source = Assembly.GetAssembly(typeof(SelectIdInExcel.Properties.Resources)).GetManifestResourceStream(resourceName))
                {
                    source.CopyTo(destination);
                }
                Log($"template size: {(new FileInfo(defName)).Length}");

            }

            if (!File.Exists(Path.Combine(templatesPath, "FloorDefault.xltx")))
            {
                var resourceName1 = "SelectIdInExcel.Resources.FloorDefault.xltx";
                using (Stream destination = File.Create(Path.Combine(templatesPath, "FloorDefault.xltx")))
                using (Stream source = Assembly.GetAssembly(typeof(SelectIdInExcel.Properties.Resources)).GetManifestResourceStream(resourceName1))
                {
                    source.CopyTo(destination);
                }
            }

            if (!File.Exists(Path.Combine(templatesPath, "WallsDefault.xltx")))
            {
                var resourceName1 = "SelectIdInExcel.Resources.WallsDefault.xltx";
                using (Stream destination = File.Create(Path.Combine(templatesPath, "WallsDefault.xltx")))
                using (Stream source = Assembly.GetAssembly(typeof(SelectIdInExcel.Properties.Resources)).GetManifestResourceStream(resourceName1))
                {
                    source.CopyTo(destination);
                }
            }
        }
    }
}
