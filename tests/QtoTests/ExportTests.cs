/*
 * Exporting the selected elements by an export profile (CmdExportToExcel), and the
 * settings file the profiles live in (AppSettings).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SelectIdInExcel;
using SelectIdInExcel.AppSettingsModels;
using SelectIdInExcel.FormsDiv;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Parameter = SelectIdInExcel.AppSettingsModels.Parameter;

namespace QtoTests
{
    public class ExportTests
    {
        /// <summary>
        /// Clears AppSettings' private static cache by reflection, so the next GetSettings reads
        /// the file again instead of returning the object already in memory.
        /// </summary>
        internal static void ForgetSettings() =>
            typeof(AppSettings).GetField("settings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        /// <summary>No settings file and no cache; with profiles given, they are the stored profiles.</summary>
        internal static void ResetSettings(params ExportProfile[] profiles)
        {
            ForgetSettings();
            // Deletes the settings file under the roaming application data folder; with no file, a
            // fresh GetSettings starts with one Default profile.
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BelvezoQTO", "SelectIdInExcel.ini"));
            // Replaces the profile list on the cached settings only, without writing the file, so
            // a later ForgetSettings drops these profiles.
            if (profiles.Length > 0) AppSettings.GetSettings().ExportToExcelProfiles = profiles.ToList();
        }

        /// <summary>
        /// Each tuple gives a parameter name, whether it is a built-in parameter name, and whether
        /// it is read from the instance rather than from the type.
        /// </summary>
        internal static ExportProfile Profile(string name, params (string name, bool bip, bool instance)[] parameters) => new ExportProfile
        {
            ID = Guid.NewGuid(), Name = name, TemplatePath = "",
            Parameters = parameters.Select(p => new Parameter { ParameterName = p.name, BIP = p.bip, Instance = p.instance }).ToList()
        };

        /// <summary>
        /// Runs the command as Revit does; the profile dialog picks the profile at index choose (null:
        /// not answered here). The sheet is that of the Excel the run created, if any.
        /// </summary>
        internal static (Result result, Excel.Worksheet sheet) Export(UIApplication uiapp, int? choose)
        {
            // Counting Excel instances before the run shows whether the command opened a new one;
            // the sheet is taken only from that new instance and its single worksheet.
            int excels = Excel.Application.Instances.Count;
            if (choose != null)
                Dialogs.Answer<SelectExportProfile>(form =>
                {
                    // The index picks from the dialog's list in the order of the stored profiles,
                    // and pressing Export lets the command go on with that profile.
                    form.Controls.OfType<ListBox>().Single().SelectedIndex = choose.Value;
                    Dialogs.Click(form, "Export");
                });
            string message = "";
            var result = new CmdExportToExcel().Execute(new ExternalCommandData(uiapp), ref message, new ElementSet());
            var sheet = Excel.Application.Instances.Count == excels ? null
                : Excel.Application.Instances.Last().ActiveWorkbook.Worksheets.Cast<Excel.Worksheet>().Single();
            return (result, sheet);
        }

        /// <summary>
        /// Reads Value2 of cells 1..columns in a 1-based row, with null for empty cells.
        /// </summary>
        internal static object[] Row(Excel.Worksheet sheet, int row, int columns) =>
            Enumerable.Range(1, columns).Select(c => (object)sheet.Cells[row, c].Value2).ToArray();

        [Fact]
        public void Export_WritesProfileProjectInformationAndTheSelectedElementsValues()
        {
            var doc = new Document("Sample");
            doc.ProjectInformation.AddParameter(BuiltInParameter.PROJECT_ORGANIZATION_NAME, StorageType.String, "Acme");
            doc.ProjectInformation.AddParameter(BuiltInParameter.PROJECT_NUMBER, StorageType.String, "P-042");
            var level = new Level("Level 1", 0);
            var rated = new WallType("Rated 200", 0.656);
            rated.AddParameter("Fire Rating", StorageType.String, "EI60");
            var a = doc.Add(new Wall(rated, level, new XYZ(0, 0, 0), new XYZ(10, 0, 0), 10));
            var b = doc.Add(new Wall(new WallType("Plain 100", 0.328), level, new XYZ(0, 0, 0), new XYZ(20, 0, 0), 10));
            a.AddParameter("Checked", StorageType.Integer, 1, ParameterType.YesNo);
            b.AddParameter("Checked", StorageType.Integer, 0, ParameterType.YesNo);
            var uiapp = new UIApplication(doc);
            uiapp.ActiveUIDocument.Selection.SetElementIds(new[] { a.Id, b.Id });
            // Index 1 is Walls, which exports the built-in computed area and Checked from each
            // wall and Fire Rating from the wall's type.
            ResetSettings(Profile("Empty"),
                Profile("Walls", ("HOST_AREA_COMPUTED", true, true), ("Checked", false, true), ("Fire Rating", false, false)));

            var (result, sheet) = Export(uiapp, 1);

            Assert.Equal(Result.Succeeded, result);
            // Row 1 carries the profile name in column B, and project information follows as label
            // and value pairs, of which rows 3 and 9 are checked.
            Assert.Equal("Walls", Row(sheet, 1, 2)[1]);
            Assert.Equal(new object[] { "Organization Name", "Acme" }, Row(sheet, 3, 2));
            Assert.Equal(new object[] { "Project Number", "P-042" }, Row(sheet, 9, 2));
            // Row 11 heads each column with the parameter name and whether it is read from the
            // instance or the type.
            Assert.Equal(new object[] { "HOST_AREA_COMPUTED / Instance", "Checked / Instance", "Fire Rating / Type" }, Row(sheet, 11, 3));
            // 100 and 200 square feet in square metres
            Assert.Equal(9.290304, (double)Row(sheet, 12, 1)[0], 6);
            // A yes/no value of 1 is written as the text True, and 0 in the next row as False.
            Assert.Equal(new object[] { "True", "EI60" }, Row(sheet, 12, 3).Skip(1));
            Assert.Equal(18.580608, (double)Row(sheet, 13, 1)[0], 6);
            // Wall b's type has no Fire Rating, so its cell holds the not-found message instead of
            // a value.
            Assert.Equal(new object[] { "False", "Parameter [Fire Rating]not found!" }, Row(sheet, 13, 3).Skip(1));
            // Nothing is written after the rows of the two selected walls.
            Assert.Equal(new object[] { null, null, null }, Row(sheet, 14, 3));
        }

        [Fact]
        public void Export_FailsWithoutSelection_WithoutParameters_AndWhenTheDialogIsClosed()
        {
            var doc = new Document("Sample");
            var wall = doc.Add(new Wall(new WallType("Plain", 0.3), new Level("L1", 0), new XYZ(0, 0, 0), new XYZ(10, 0, 0), 10));
            var uiapp = new UIApplication(doc);
            // Empty has no parameters and Walls has one, so each step below fails for a different
            // reason.
            ResetSettings(Profile("Empty"), Profile("Walls", ("CURVE_ELEM_LENGTH", true, true)));
            void Fails(int? choose)
            {
                var (result, sheet) = Export(uiapp, choose);
                Assert.Equal(Result.Failed, result);
                Assert.Null(sheet);
            }
            var shown = new List<string>();
            TaskDialog.Shown = (title, text) => shown.Add(text);
            try
            {
                // This close answers the profile dialog should the run without selection show it;
                // otherwise it closes the dialog of the next run.
                Dialogs.Answer<SelectExportProfile>(form => form.Close());
                // With nothing selected, the command fails with a single warning and opens no
                // Excel.
                Fails(null);
                Assert.Equal(new[] { "Please select elememts!" }, shown);

                uiapp.ActiveUIDocument.Selection.SetElementIds(new[] { wall.Id });
                // Now a wall is selected, so the pending close reaches this run's profile dialog;
                // the run fails and adds no message.
                Fails(null);
                Assert.Single(shown);
                // Index 0 is the Empty profile, and choosing it fails with a message about the
                // missing parameters.
                Fails(0);
                Assert.StartsWith("No parameters choosen!", shown.Last());
            }
            finally { TaskDialog.Shown = null; }
        }

        [Fact]
        public void Settings_WrittenByUpdateSetting_AreReadBackByAFreshLoad()
        {
            // With no file and no cache, the first GetSettings builds settings holding one Default
            // profile.
            ResetSettings();
            var settings = AppSettings.GetSettings();
            Assert.Equal("Default", settings.ExportToExcelProfiles.Single().Name);
            var walls = Profile("Walls", ("CURVE_ELEM_LENGTH", true, true), ("Fire Rating", false, false));
            walls.TemplatePath = "/tmp/Walls.xltx";
            settings.ExportToExcelProfiles.Add(walls);
            // ID is set to false so that the reload can show the flag being written and read back.
            settings.ID = false;

            // UpdateSetting writes the cached settings to the file; ForgetSettings then drops the
            // cache, so the next load must parse that file.
            AppSettings.EnsureSettingsExists().UpdateSetting();
            ForgetSettings();

            var loaded = AppSettings.GetSettings();
            // A different object shows that the values came from the file and not from the cache.
            Assert.NotSame(settings, loaded);
            Assert.False(loaded.ID);
            var profile = loaded.ExportToExcelProfiles.Last();
            Assert.Equal((walls.ID, "Walls", "/tmp/Walls.xltx"), (profile.ID, profile.Name, profile.TemplatePath));
            Assert.Equal(new[] { "CURVE_ELEM_LENGTH True True", "Fire Rating False False" },
                profile.Parameters.Select(p => $"{p.ParameterName} {p.BIP} {p.Instance}"));
        }
    }
}
