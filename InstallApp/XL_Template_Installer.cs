/*
 * Manages the spreadsheet templates kept in a Templates folder under the user's Documents folder.
 * hasDefaultQtoTemplate checks for Default.xltx only, and the installer uses that check as its
 * first-run signal. Install_XL_Templates creates the folder if needed, then writes three templates
 * from resources embedded in the assembly that defines SelectIdInExcel.Properties.Resources.
 * Existing files are never overwritten, so templates the user has edited survive a repeat run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using SelectIdInExcel.Properties;

namespace InstallApp
{
    class XL_Template_Installer
    {
        public static string getTemplatesPath()
        {
            // SpecialFolder.Personal maps to the user's Documents folder, and both the check and
            // the install build their paths from this one method.
            var templatesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BelvezoQTO\\Templates");
            return templatesPath;
        }


        public static bool hasDefaultQtoTemplate()
        {
            var templatesPath = getTemplatesPath();
            var defaultXlTpl = "Default.xltx";            
            var defaultTmplPath = Path.Combine(templatesPath, defaultXlTpl);
            // Only Default.xltx is checked, so a folder that holds just the floor or walls
            // template still counts as a first run.
            var res = File.Exists(defaultTmplPath);
            return res;
        }


        /// <summary>
        /// save the embedded *.xltx Templates to the user's Documents folder
        /// </summary>
        public static void Install_XL_Templates()
        {
            var templatesPath = getTemplatesPath(); 
            bool exists = Directory.Exists(templatesPath);
            Installer.Log($"template path exists? {exists} [{templatesPath}]");
            if (!exists)
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(templatesPath);
            }

            // The resource names must match the embedded manifest names exactly. Default.xltx is
            // the file whose presence makes later runs count as updates.
            storeTemplate("Default.xltx", "SelectIdInExcel.Resources.Default.xltx", templatesPath);
            storeTemplate("FloorDefault.xltx", "SelectIdInExcel.Resources.FloorDefault.xltx", templatesPath);
            storeTemplate("WallsDefault.xltx", "SelectIdInExcel.Resources.WallsDefault.xltx", templatesPath);
        }


        /// <summary>
        /// create the *.xltx template for excel, which is used by revit
        /// </summary>
        /// <param name="xlTplName"></param>
        /// <param name="resPath"></param>
        /// <param name="templatesPath"></param>
        private static void storeTemplate(string xlTplName, string resPath, string templatesPath)
        {
            // Existing files are skipped, so a repeat run keeps the user's edits and logs nothing
            // for those files.
            if (!File.Exists(Path.Combine(templatesPath, xlTplName)))
            {
                var dest = Path.Combine(templatesPath, xlTplName);

                // store the xltx-template-excelfile to the templates folder
                using (Stream writeStream = File.Create(dest))
                {
                    // Obtain the Embedded Resource File
                    using (Stream readStream = Assembly.GetAssembly(typeof(SelectIdInExcel.Properties.Resources)).
                                       GetManifestResourceStream(resPath))
                    {
                        // Read from the Embedded File and Write to the File Stream
                        readStream.CopyTo(writeStream);
                    }
                }
                // The length is read after the using block has closed the stream, so it reflects
                // the fully written file.
                Installer.Log($"template size: {new FileInfo(dest).Length} [{xlTplName}]");
            }
        }

    }
}
