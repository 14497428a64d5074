/*
 * The export settings form (InstanceQTOSettings) as CmdInstanceSettings creates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SelectIdInExcel;
using SelectIdInExcel.Settings;
using SelectIdInExcel.Settings.ExportSelection;
using Xunit;
using static QtoTests.ExportTests;

namespace QtoTests
{
    /// <summary>
    /// Each test drives the settings form through reflection on its private controls and handlers,
    /// and starts from the same two stored profiles, P1 with A, B, C and D and P2 with E.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        private readonly Wall wall;
        private readonly UIApplication uiapp;
        private readonly InstanceQTOSettings form;
        private readonly TextBox name;
        private readonly MyListView list;

        public SettingsTests()
        {
            var doc = new Document("Sample");
            // The wall runs from (0,0,0) to (10,0,0), so its length is 10; the last test expects
            // that as 3048 millimetres.
            wall = doc.Add(new Wall(new WallType("Plain", 0.3), new Level("L1", 0), new XYZ(0, 0, 0), new XYZ(10, 0, 0), 10));
            uiapp = new UIApplication(doc);
            // Each tuple is a parameter name, its BIP flag and its Instance flag, so B (false,
            // false) is shown as a project parameter of type scope, as checked further down.
            ResetSettings(Profile("P1", ("A", false, true), ("B", false, false), ("C", false, true), ("D", false, true)),
                Profile("P2", ("E", false, true)));
            form = new InstanceQTOSettings(uiapp);
            form.Show();
            // DoEvents pumps the pending messages from Show, so the controls have been laid out
            // before the tests read them or take row bounds.
            Application.DoEvents();
            name = (TextBox)My("exportNameTextBox");
            list = (MyListView)My("settingsListView");
        }

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own form, and this closes
        /// it.
        /// </summary>
        public void Dispose() => form.Dispose();

        /// <summary>A private field of the form, or with arguments the result of its private method.</summary>
        private object My(string member, params object[] args)
        {
            const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
            // With no arguments it reads a field, and with any arguments it invokes a method, so a
            // parameterless private method cannot be called through it.
            return args.Length == 0 ? typeof(InstanceQTOSettings).GetField(member, hidden).GetValue(form)
                : typeof(InstanceQTOSettings).GetMethod(member, hidden).Invoke(form, args);
        }

        private void Click(string button) => ((Button)My(button)).PerformClick();

        /// <summary>
        /// The first-column text of every row, in display order.
        /// </summary>
        private string[] Rows() => list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

        /// <summary>The name box and the list view's parameter names, e.g. "P2: E".</summary>
        private string Shown() => name.Text + ": " + string.Join(" ", Rows());

        /// <summary>
        /// These read the settings object AppSettings returns, which already shows form edits
        /// before Save, as the rename check shows.
        /// </summary>
        private static string[] Names() => AppSettings.GetSettings().ExportToExcelProfiles.Select(p => p.Name).ToArray();

        private static string[] Parameters(int profile) =>
            AppSettings.GetSettings().ExportToExcelProfiles[profile].Parameters.Select(p => p.ParameterName).ToArray();

        [Fact]
        public void Profiles_NewCopyDeleteRenameAndSwitch_ChangeTheListAndSaveWritesThem()
        {
            Assert.Equal("P1: A B C D", Shown());
            Assert.Equal(new[] { "B", "Project Parameter", "Type" }, list.Items[1].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            name.Text = "First";
            Assert.Equal(new[] { "First", "P2" }, Names());
            // With no row selected, Remove leaves the list unchanged.
            Click("removeParamButton");
            Assert.Equal("First: A B C D", Shown());
            list.Items[0].Selected = true;
            Click("removeParamButton");

            ((ComboBox)My("selectSettingsComboBox")).SelectedIndex = 1;
            Assert.Equal("P2: E", Shown());
            // Switching profiles kept the unsaved removal of A in profile 0's stored parameters.
            Assert.Equal(new[] { "B", "C", "D" }, Parameters(0));

            // Copy copies the stored profile; the unsaved removal goes into the original.
            list.Items[0].Selected = true;
            Click("removeParamButton");
            Click("copySettingsButton");
            Assert.Equal("P2 Copy: E", Shown());
            Assert.Empty(Parameters(1));
            // A new profile is appended after the copy, with an empty list, while the copy in slot
            // 2 still holds E.
            Click("newSettingsButton");
            Assert.Equal(new[] { "First", "P2", "P2 Copy", "New Profile" }, Names());
            Assert.Equal("New Profile: ", Shown());
            Assert.Equal(new[] { "E" }, Parameters(2));

            // Delete drops the current profile, New Profile, and the form falls back to the first
            // one.
            Click("deleteSettingsButton");
            Assert.Equal(new[] { "First", "P2", "P2 Copy" }, Names());
            Assert.Equal("First: B C D", Shown());

            name.Text = "Walls";
            Click("saveButton");
            ForgetSettings();
            Assert.Equal(new[] { "Walls", "P2", "P2 Copy" }, Names());
            // After the stored settings are forgotten and reloaded, the first saved parameter is B
            // with both flags false.
            Assert.Equal("B False False", AppSettings.GetSettings().ExportToExcelProfiles[0].Parameters
                .Select(p => $"{p.ParameterName} {p.BIP} {p.Instance}").First());
        }

        [Fact]
        public void Profiles_AllDeletedAndSaved_TheFormStillOpens()
        {
            // The first delete removes P1 and shows P2, so the second delete removes P2 and leaves
            // no profiles.
            Click("deleteSettingsButton");
            Click("deleteSettingsButton");
            Click("saveButton");
            ForgetSettings();
            Assert.Empty(Names());

            // A fresh form over the empty profile list still opens and shows an empty name.
            using (var again = new InstanceQTOSettings(uiapp))
                Assert.Equal("", ((TextBox)typeof(InstanceQTOSettings).GetField("exportNameTextBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(again)).Text);
        }

        [Fact]
        public void CopyTemplate_OntoItself_KeepsTheTemplate()
        {
            var template = System.IO.Path.Combine(Dialogs.Home, "Own.xltx");
            System.IO.File.WriteAllText(template, "own template");
            ((TextBox)My("templatePathTextBox")).Text = template;
            IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(d => new[] { d }.Concat(All(d)));
            // The save dialog gets the template's own path typed into its plain, empty file-name
            // combo. The overwrite prompt's handler is registered first because that prompt
            // appears during the Save click.
            Dialogs.Answer<Form>(save =>
            {
                Dialogs.Answer<Form>(overwrite => Dialogs.Click(overwrite, "OK"), "Save");
                All(save).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.Text == "").Text = template;
                All(save).OfType<Button>().First(b => b.Text == "Save").PerformClick();
            }, "Save file:");

            Click("copyTemplateButton");

            // Copying the file onto itself left its content unchanged.
            Assert.Equal("own template", System.IO.File.ReadAllText(template));
        }

        [Fact]
        public void Drag_DropsARowOnTheLowerHalfOfAnother_AfterIt()
        {
            System.Drawing.Rectangle a = list.Items[0].GetBounds(ItemBoundsPortion.Entire), c = list.Items[2].GetBounds(ItemBoundsPortion.Entire);
            MouseEventArgs At(int x, int y) => new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);

            // The press lands in the middle of row 0 (A). The move is 2 pixels above the bottom of
            // row 2 (C), its lower half, so the drop marker is after row 2 and there is none
            // before a row.
            My("settingsListView_MouseDown", list, At(a.X + 5, a.Y + a.Height / 2));
            My("settingsListView_MouseMove", list, At(5, c.Bottom - 2));
            Assert.Equal((-1, 2), (list.LineBefore, list.LineAfter));
            My("settingsListView_MouseUp", list, At(5, c.Bottom - 2));

            // Dropping moves A after C, which turns A B C D into B C A D; Save then writes that
            // order to profile 0.
            Assert.Equal(new[] { "B", "C", "A", "D" }, Rows());
            Click("saveButton");
            Assert.Equal(new[] { "B", "C", "A", "D" }, Parameters(0));
        }

        [Fact]
        public void AddParameter_PickedBuiltInParameter_IsSavedAndExported()
        {
            // With the wall selected, the picker lists the wall's parameters.
            uiapp.ActiveUIDocument.Selection.SetElementIds(new[] { wall.Id });
            Dialogs.Answer<AddParameter>(picker =>
            {
                var rows = picker.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>();
                rows.First(r => r.Text == "CURVE_ELEM_LENGTH").Selected = true;
                Dialogs.Click(picker, "Add");
            });

            Click("addParamButton");

            // The picked parameter becomes the fifth row, after A to D, marked as a built-in
            // instance parameter.
            Assert.Equal(new[] { "CURVE_ELEM_LENGTH", "Built In Parameter", "Instance" },
                list.Items[4].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            Click("saveButton");
            var (result, sheet) = Export(uiapp, 0);
            Assert.Equal(Result.Succeeded, result);
            // 10 feet in millimetres
            Assert.Equal(new object[] { "CURVE_ELEM_LENGTH / Instance", 3048.0 }, new[] { Row(sheet, 11, 5)[4], Row(sheet, 12, 5)[4] });
        }
    }
}
