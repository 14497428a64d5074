/*
 * Tests the two installer programs against a temporary user profile. The constructor gives each
 * test an empty Revit add-in folder with version folders 2019, 2020 and 2023, and no templates
 * folder. On a first run a version picker is answered, and a manifest is written for each ticked
 * version and the templates are copied; a declined run writes nothing. With a manifest already
 * present, Main runs without any dialog being answered and rewrites only that manifest. The
 * version switch prints a define line and writes a batch file, and the second installer also
 * deletes a machine-wide manifest on its first run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using SelectIdInExcel.Forms;
using Xunit;

namespace QtoTests
{
    public class InstallerTests
    {
        private readonly string addins;
        private readonly string templates;
        /// <summary>
        /// Each written manifest must point at the plugin DLL that sits beside the add-in assembly.
        /// </summary>
        private readonly string pluginPath = Path.Combine(Path.GetDirectoryName(typeof(SelectIdInExcel.App).Assembly.Location), "QtoRevitPlugin.dll");

        public InstallerTests()
        {
            addins = Dialogs.Fresh(".config/Autodesk/Revit/Addins");
            // 2023 is created as well, yet only 2019 and 2020 are expected to be offered in the
            // picker.
            foreach (var version in new[] { "2019", "2020", "2023" }) Directory.CreateDirectory(Path.Combine(addins, version));
            // Fresh deletes the BelvezoQTO folder, so the templates folder exists only if an
            // install copies it.
            templates = Path.Combine(Dialogs.Fresh("BelvezoQTO"), "Templates");
        }

        private string Manifest(string version) => Path.Combine(addins, version, "BelvezoQTO.addin");

        /// <summary>
        /// Answers the first-run dialog: records the offered versions, unticks 2019, presses OK,
        /// then presses OK on the closing message, whose text it records.
        /// </summary>
        private (List<string> offered, List<string> message) AnswerFirstRun()
        {
            var offered = new List<string>();
            var message = new List<string>();
            // The handler runs inside the picker's message loop, and it arms the answer for the
            // closing message before pressing OK, since that message appears once OK is pressed.
            Dialogs.Answer<FrmBelveZoQto>(form =>
            {
                var list = form.Controls.OfType<CheckedListBox>().Single();
                offered.AddRange(list.Items.Cast<string>());
                // Unticking 2019 leaves only 2020, so a manifest must appear there alone.
                list.SetItemChecked(list.Items.IndexOf("2019"), false);
                Dialogs.Answer<FrmMessageDialog>(done =>
                {
                    message.Add(done.Controls.OfType<Label>().Single().Text);
                    Dialogs.Click(done, "OK");
                });
                Dialogs.Click(form, "OK");
            });
            return (offered, message);
        }

        private void AssertFirstRunInstalled(List<string> offered, List<string> message)
        {
            // The list is sorted first, because the order of the picker's items is not checked.
            Assert.Equal(new[] { "2019", "2020" }, offered.OrderBy(v => v));
            Assert.False(File.Exists(Manifest("2019")));
            Assert.False(File.Exists(Manifest("2023")));
            var manifest = XDocument.Load(Manifest("2020")).Root.Element("AddIn");
            Assert.Equal(pluginPath, manifest.Element("Assembly").Value);
            Assert.Equal("SelectIdInExcel.App", manifest.Element("FullClassName").Value);
            // Each of the three templates must be copied and must not be empty.
            foreach (var template in new[] { "Default.xltx", "FloorDefault.xltx", "WallsDefault.xltx" })
                Assert.True(new FileInfo(Path.Combine(templates, template)).Length > 0, template);
            Assert.Contains("BelvezoQTO has been installed!", message.Single());
        }

        [Fact]
        public void InstallApp_FirstRun_InstallsIntoTheTickedVersionsAndCopiesTheTemplates()
        {
            var (offered, message) = AnswerFirstRun();

            Assert.Equal(0, ValteBex.Program.Main(new string[0]));

            AssertFirstRunInstalled(offered, message);
            // Main also writes setup.log in the profile, recording the user's answer.
            Assert.Contains("user said YES to install.", File.ReadAllText(Path.Combine(Dialogs.Home, "setup.log")));
        }

        [Fact]
        public void InstallApp_DeclinedFirstRun_WritesNothing()
        {
            // On Cancel, Main still returns 0 but writes no manifest in any version folder and
            // creates no templates folder.
            Dialogs.Answer<FrmBelveZoQto>(form => Dialogs.Click(form, "Cancel"));

            Assert.Equal(0, ValteBex.Program.Main(new string[0]));

            Assert.Empty(Directory.GetFiles(addins, "*.addin", SearchOption.AllDirectories));
            Assert.False(Directory.Exists(templates));
        }

        [Fact]
        public void InstallApp_Update_RewritesOnlyTheExistingManifests()
        {
            // A template and a 2019 manifest already exist; the run must repoint that manifest at
            // the plugin, leave 2020 without one and keep the template's text.
            Directory.CreateDirectory(templates);
            File.WriteAllText(Path.Combine(templates, "Default.xltx"), "kept");
            File.WriteAllText(Manifest("2019"), "<RevitAddIns><AddIn><Assembly>old</Assembly></AddIn></RevitAddIns>");

            Assert.Equal(0, ValteBex.Program.Main(new string[0]));

            Assert.Equal(pluginPath, XDocument.Load(Manifest("2019")).Root.Element("AddIn").Element("Assembly").Value);
            Assert.False(File.Exists(Manifest("2020")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(templates, "Default.xltx")));
        }

        [Fact]
        public void InstallApp_Version_PrintsItAndWritesSetupVersionBat()
        {
            var folder = Dialogs.Fresh("version");
            Directory.CreateDirectory(folder);
            var cwd = Environment.CurrentDirectory;
            var output = Console.Out;
            var printed = new StringWriter();
            try
            {
                // With -v, Main prints to the console and writes its batch file into the current
                // directory, so both are redirected here and restored in finally.
                Environment.CurrentDirectory = folder;
                Console.SetOut(printed);
                Assert.Equal(0, ValteBex.Program.Main(new[] { "-v" }));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                Console.SetOut(output);
            }

            var v = typeof(ValteBex.Program).Assembly.GetName().Version;
            // Both outputs carry the assembly's major.minor.build; for example, 1.2.3 gives
            // setup_1.2.3.exe.
            Assert.Equal($"#define MyAppVersion \"{v.Major}.{v.Minor}.{v.Build}\"", printed.ToString().Trim());
            Assert.Equal($"set SETUP_EXE=setup_{v.Major}.{v.Minor}.{v.Build}.exe", File.ReadAllText(Path.Combine(folder, "setupVersion.bat")));
        }

        [Fact]
        public void GalreTor_FirstRun_RemovesTheCommonManifestAndInstalls()
        {
            // Under Mono the common application data folder is /usr/share.
            var common = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk/Revit/Addins/2019");
            // Places a machine-wide 2019 manifest, which the first run must delete before it
            // installs per user.
            Directory.CreateDirectory(common);
            File.WriteAllText(Path.Combine(common, "BelvezoQTO.addin"), "<RevitAddIns />");
            var (offered, message) = AnswerFirstRun();

            GalreTor.Program.Main(new[] { "--squirrel-firstrun" });

            Assert.False(File.Exists(Path.Combine(common, "BelvezoQTO.addin")));
            AssertFirstRunInstalled(offered, message);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("--squirrel-updated")]
        public void GalreTor_Update_RewritesOnlyTheExistingManifests(string arg)
        {
            // No machine-wide Addins folder (Mono: /usr/share/Autodesk/Revit/Addins; the first-run test makes one).
            var common = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk/Revit/Addins");
            // Removing the machine-wide folder leaves only the per-user 2020 manifest, so the same
            // outcome is expected with and without the update argument.
            if (Directory.Exists(common)) Directory.Delete(common, true);
            File.WriteAllText(Manifest("2020"), "<RevitAddIns><AddIn><Assembly>old</Assembly></AddIn></RevitAddIns>");

            // Both argument lists must rewrite only the 2020 manifest, create none for 2019 and
            // copy no templates.
            GalreTor.Program.Main(arg == null ? new string[0] : new[] { arg });

            Assert.Equal(pluginPath, XDocument.Load(Manifest("2020")).Root.Element("AddIn").Element("Assembly").Value);
            Assert.False(File.Exists(Manifest("2019")));
            Assert.False(Directory.Exists(templates));
        }
    }
}
