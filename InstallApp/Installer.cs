/*
 * Finds the per-user add-in folders of the supported versions, chooses which of them get the
 * add-in, and writes a manifest into each one. findDirsToInstall branches on the first-run flag: a
 * first run shows a selection dialog, and an update reuses the folders that already hold the
 * manifest. installAddin_Heads loads the shipped manifest once, points it at the plugin DLL beside
 * the installer, and saves that same document into every chosen folder. Log is the shared logger
 * for all setup classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using ValteBex;
using SelectIdInExcel.Forms;

namespace InstallApp
{
    public class Installer
    {

        /// <summary>
        /// This is joined with the installer's own folder to form the assembly path written into
        /// the manifest.
        /// </summary>
        private const string AssemblyName = "QtoRevitPlugin.dll";

        /// <summary>
        /// Only subfolders named exactly as one of these entries are offered or updated, so a
        /// folder named 2023 is ignored.
        /// </summary>
        private static readonly List<string> SUPPORTED_versions = new List<string> { "2017", "2018", "2019", "2020", "2021", "2022" };

        public static void Log(string msg)
        {
            string fullMsg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg;
            // Only the file copy gets the newline appended, because Console.WriteLine adds its
            // own.
            // AppendAllText creates the log file on the first call and appends to it on every
            // later call.
            File.AppendAllText(Program.logFile, fullMsg + "\n");
            Console.WriteLine(fullMsg);
        }

        public static bool isFirstRun()
        {
            var xlMissing = !InstallApp.XL_Template_Installer.hasDefaultQtoTemplate();
            Log($"firstRun: (no-template) {xlMissing}");
            return xlMissing;
        }


        private static List<string> findAvailDirs(string addinsRootPath)
        {
            // This lists only the immediate subfolders, and it throws if the add-ins root folder
            // does not exist.
            var subfolders = Directory.GetDirectories(addinsRootPath);
            // Matching uses the last path component, so ...\Addins\2021 is kept and
            // ...\Addins\Backup is dropped.
            var addinAvailableSubfolders = subfolders.Where(subfolder => SUPPORTED_versions.Contains(new DirectoryInfo(subfolder).Name)).ToList();

            Log($"found #{addinAvailableSubfolders.Count()} revit-version subfolders in addinPath.");
            return addinAvailableSubfolders;
        }


        public static List<string> findDirsToInstall(bool firstRun)
        {
            var addinsRootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk\\Revit\\Addins");
            Log("addinPath root folder: " + addinsRootPath);

            var AVAIL_revitAddinDirs = findAvailDirs(addinsRootPath);

            List<string> selectedAddinDirs = null;
            if (firstRun)
            {
                selectedAddinDirs = promptFolder_firstInstall(addinsRootPath, AVAIL_revitAddinDirs);
                
                if (selectedAddinDirs== null)
                {                    
                    return null;
                }
            }
            else
            {
                // An update touches only the versions that already have the manifest, so folders
                // left unselected on the first run stay untouched; the list may be empty.
                selectedAddinDirs = AVAIL_revitAddinDirs.Where(f => File.Exists(Path.Combine(f, "BelvezoQTO.addin"))).ToList();
                Log($"Update. set directories-selection to the existing ones containing BelvezoQTO.addin. #{selectedAddinDirs.Count()}");
            }
            return selectedAddinDirs;
        }
              

        private static List<string> promptFolder_firstInstall(string addinsRootPath, List<string> AVAIL_revitAddinDirs)
        {
            // The dialog receives bare version names such as 2019, and its Res returns the ticked
            // subset as names too.
            List<string> addinListFileToSave = AVAIL_revitAddinDirs.Select(d => new DirectoryInfo(d).Name).ToList();

            using (var dialog_step1 = new FrmBelveZoQto(addinListFileToSave))
            {
                List<string> selectedAddinDirs = null;

                // Any result other than OK, including closing the window, counts as declining and
                // leads to a null return.
                var res_step1 = dialog_step1.ShowDialog() == DialogResult.OK;

                if (!res_step1)
                {
                    
                    Log("user said NO to install.");
                } else
                {
                    Log("user said YES to install.");

                    Log("limiting the directories-selection to those the user selected:");
                    addinListFileToSave = dialog_step1.Res;
                    // The names are turned back into full paths under the root, so 2020 becomes
                    // <root>\2020.
                    selectedAddinDirs = addinListFileToSave.Select(v => Path.Combine(addinsRootPath, v)).ToList();
                }

                return selectedAddinDirs;
            }
                
            
        }


        public static void installAddin_Heads(IEnumerable<string> addinFolders)
        {
            // Both the manifest template and the plugin DLL are looked up in the folder of the
            // assembly that defines SelectIdInExcel.AppSettingsModels.Parameter.
            var assemblyDirPath = Path.GetDirectoryName(Assembly.GetAssembly(typeof(SelectIdInExcel.AppSettingsModels.Parameter)).Location);
            Log("cur assembly path: " + assemblyDirPath + " (FOR TEMPLATE)");

            var src_addinFilePath = Path.Combine(assemblyDirPath, "AddinFile\\BelvezoQTO.addin");
            Log("addinXML Src Path: " + src_addinFilePath);


            XDocument doc = XDocument.Load(src_addinFilePath);

            if (doc != null)
            {
                Log(".addin-xml found.");
                var assemblyPath = Path.Combine(assemblyDirPath, AssemblyName);
                Log("assemblyPath: " + assemblyPath + " (will be set in the addin.)");
                
                // Change the Dll Assembly path.
                var path_element = doc.XPathSelectElement("RevitAddIns/AddIn/Assembly");
                // This is set once before the loop, so every version folder gets an identical
                // manifest that points at one shared DLL location.
                path_element.Value = assemblyPath;
            }
            else
            {
                Log("error - no .addin-XML found here!- can't set addin assembly path!");
            }

            foreach (var addinFolderPath in addinFolders)
            {
                Log("string updated .addin template at " + addinFolderPath);
                // Saving overwrites any existing manifest, which is how an update run refreshes
                // the assembly path.
                doc.Save(Path.Combine(addinFolderPath, "BelvezoQTO.addin"));
            }
        }
                

         

    }
}
