/*
 * Runs one per-user setup pass. With -v it only reports the build version. Otherwise it decides
 * between first run and update, picks the add-in folders and writes the add-in manifest into each.
 * Only a first run also copies the spreadsheet templates and shows a closing message. An update
 * run waits for a key press instead.
 */
using InstallApp;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Forms;
namespace ValteBex
{
    class Program
    {
        /// <summary>
        /// Every Installer.Log call appends to this path in the user profile, so it is set by the
        /// static initializer before any log line is written.
        /// </summary>
        public static string logFile = Path.Combine(logRoot(), "setup.log");

        public static string logRoot()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }

        /*
         InstallApp.exe is invoked by setup.exe as a last step of $belvezo-qto setup.
        we don't need admin-rights!
        all files can be copied to the userprofile.
        the revit-plugin will also be registered at the same (user)profile.
        */
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Any(a => a == "-v"))
            {
                return showVersion();
            }
            Installer.Log("\n                 Log initialized.");
            // This is read before the templates are copied below. Copying the default template
            // makes every later run count as an update.
            bool firstRun = Installer.isFirstRun();
            var dirsToInstall = Installer.findDirsToInstall(firstRun);
            // Null comes back only when the user declines the first-run dialog. An empty list
            // still continues, and then no folder is written.
            if (dirsToInstall==null)
            {
                return 0; //DONE.
            }
            Installer.installAddin_Heads(dirsToInstall);

            if (firstRun)
            {
                Installer.Log("installing revit excel templates during FIRST-RUN:");
                XL_Template_Installer.Install_XL_Templates();

                var frmMsg = new SelectIdInExcel.Forms.FrmMessageDialog("BelvezoQTO has been installed!\r\n\r\nThanks for choosing BelvezoQTO.", "OK");
                frmMsg.ShowDialog();

            } else
            {
                Installer.Log("PRESS KEY");
                Console.ReadKey();
            }

            return 0;
        }

        private static int showVersion()
        {
            var v = Assembly.GetExecutingAssembly().GetName().Version;
            Console.WriteLine($"#define MyAppVersion \"{v.Major}.{v.Minor}.{v.Build}\"");
            
            //saves setupVersion.bat in the current dir
            File.WriteAllText("setupVersion.bat", $"set SETUP_EXE=setup_{v.Major}.{v.Minor}.{v.Build}.exe");
            return 0;
        }
        private static void testUpdater()
        {
            var v = Assembly.GetExecutingAssembly().GetName().Version;
            soldeto.CheckForUpdates.localUpdate(v, 2020, "belvezo_qto");
        }
    }
}
