/*
 * Edits the stored export profiles in a dialog: the combo box picks a profile, its name, template
 * path and parameter list are copied into the text boxes and list view, and the on-screen values
 * are written back to that profile when another one is picked or Save is pressed. The field
 * shownExportProfile ties the controls to one profile in AppSettings, and every handler looks that
 * profile up again by ID instead of holding a reference. Parameters move between the model and the
 * list view as three display strings per row, so LoadParameters and SaveParameters must use
 * exactly the same texts. Other handlers open a modeless parameter picker and wait for it, reorder
 * rows by mouse drag, and browse, copy or open the spreadsheet template through file dialogs and
 * Excel interop.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using SelectIdInExcel.AppSettingsModels;
using SelectIdInExcel.Settings.ExportSelection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace SelectIdInExcel.Settings
{
    public partial class InstanceQTOSettings : Form
    {
        UIApplication app;
        /// <summary>
        /// Element ID from the last parameter picker, passed to the next picker so it opens on the
        /// same element; null until a picker has closed.
        /// </summary>
        int? lastElemId;
        /// <summary>
        /// Set by every constructor call and read through GetApp when a parameter picker is
        /// created.
        /// </summary>
        static UIApplication staticApp;

        public InstanceQTOSettings(UIApplication _app)
        {
            app = _app;
            staticApp = _app;
            InitializeComponent();

            // These names match the properties of ComboBoxItem, so the list shows the profile name
            // and carries the profile ID.
            selectSettingsComboBox.DisplayMember = "Text";
            selectSettingsComboBox.ValueMember = "Value";
            LoadExportProfilesToComboBox();
            // Selecting index 0 runs the selection handler, which fills the controls with the
            // first profile. With no profile stored nothing is shown until New adds one.
            if (selectSettingsComboBox.Items.Count > 0)
                selectSettingsComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// ID of the profile whose values are in the controls; Guid.Empty means none is shown, and
        /// the handlers below then skip their lookup.
        /// </summary>
        private Guid shownExportProfile = Guid.Empty;
        private void selectSettingsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            //if previous profile was selected save changes
            if (shownExportProfile != Guid.Empty)
            {
                // Writes the controls back into the profile that was on screen before the switch,
                // so edits carry over without pressing Save.
                var exportProfile = AppSettings.GetSettings().ExportToExcelProfiles.First(p => p.ID == shownExportProfile);
                exportProfile.TemplatePath = templatePathTextBox.Text;
                exportProfile.Name = exportNameTextBox.Text;
                SaveParameters(exportProfile);
            }

            if (selectSettingsComboBox.SelectedItem == null)
                return;

            var item = selectSettingsComboBox.SelectedItem as ComboBoxItem;
            var selectedExportProfileID = item.Value;
            var selectedExportProfile = AppSettings.GetSettings().ExportToExcelProfiles.First(p => p.ID == selectedExportProfileID);
            // Must be set before the name box is filled: the TextChanged handler writes the box
            // text into the profile with this ID, so a later assignment would rename the previous
            // profile.
            shownExportProfile = selectedExportProfileID;
            exportNameTextBox.Text = selectedExportProfile.Name;
            templatePathTextBox.Text = selectedExportProfile.TemplatePath;
            LoadParameters(selectedExportProfile.Parameters);
            // Clearing the selection runs this handler again. The save block then writes the
            // values just loaded back into the same profile, and the null check ends that nested
            // call.
            selectSettingsComboBox.SelectedIndex = -1;
            selectSettingsComboBox.Text = "Select export settings";
        }

        private void label5_Click(object sender, EventArgs e)
        {

        }

        private void newSettingsButton_Click(object sender, EventArgs e)
        {
            var id = Guid.NewGuid();
            var newExportProfile = new ExportProfile
            {
                ID = id,
                Name = "New Profile",
                Parameters = new List<Parameter>(),
                TemplatePath = ""
            };
            // The new profile is added at the end of the list, so the last combo box index selects
            // it. That selection first saves the profile that was shown.
            AppSettings.GetSettings().ExportToExcelProfiles.Add(newExportProfile);

            LoadExportProfilesToComboBox();
            selectSettingsComboBox.SelectedIndex = selectSettingsComboBox.Items.Count - 1;
        }

        private void copySettingsButton_Click(object sender, EventArgs e)
        {
            if (shownExportProfile == Guid.Empty)
                return;

            // The copy is built from the stored profile. List view and template edits that have
            // not been written back yet are saved into the original when the new index is
            // selected, not into the copy.
            var copiedExportProfile = AppSettings.GetSettings().ExportToExcelProfiles.First(p => p.ID == shownExportProfile);

            var id = Guid.NewGuid();
            var newExportProfile = new ExportProfile
            {
                ID = id,
                Name = copiedExportProfile.Name + " Copy",
                Parameters = new List<Parameter>(copiedExportProfile.Parameters),
                TemplatePath = copiedExportProfile.TemplatePath
            };
            AppSettings.GetSettings().ExportToExcelProfiles.Add(newExportProfile);

            LoadExportProfilesToComboBox();
            selectSettingsComboBox.SelectedIndex = selectSettingsComboBox.Items.Count - 1;
        }

        private void deleteSettingsButton_Click(object sender, EventArgs e)
        {
            if (shownExportProfile == Guid.Empty)
                return;

            var shownProfile = AppSettings.GetSettings().ExportToExcelProfiles.First(p => p.ID == shownExportProfile);
            AppSettings.GetSettings().ExportToExcelProfiles.Remove(shownProfile);
            // Cleared before the reload so the selection handler does not look for the removed
            // profile, because First would throw InvalidOperationException when nothing matches.
            shownExportProfile = Guid.Empty;
            LoadExportProfilesToComboBox();
            if (selectSettingsComboBox.Items.Count > 0)
                selectSettingsComboBox.SelectedIndex = 0;
        }

        private void exportNameTextBox_TextChanged(object sender, EventArgs e)
        {
            if (shownExportProfile == Guid.Empty)
                return;

            var shownProfile = AppSettings.GetSettings().ExportToExcelProfiles.First(p => p.ID == shownExportProfile);
            // Keeps the profile name in step with every keystroke. The combo box entry keeps its
            // old text until the list is reloaded.
            shownProfile.Name = exportNameTextBox.Text;
        }

        /// <summary>
        /// Turns each parameter into a row with the name, origin text and scope text in columns 0,
        /// 1 and 2; for example BIP true and Instance false become "Built In Parameter" and "Type".
        /// </summary>
        private void LoadParameters(List<Parameter> parameters)
        {
            settingsListView.Items.Clear();
            foreach (var para in parameters)
            {
                var paraName = para.ParameterName;
                var built = para.BIP ? "Built In Parameter" : "Project Parameter";
                var instance = para.Instance ? "Instance" : "Type";
                var itemArray = new[] { paraName, built, instance };
                settingsListView.Items.Add(new ListViewItem(itemArray));
            }
        }

        /// <summary>
        /// Rebuilds the profile's list from the rows in their current display order, so drag
        /// reordering decides the saved order. Each flag is set by comparing the cell with the
        /// exact text LoadParameters writes.
        /// </summary>
        private void SaveParameters(ExportProfile exportProfile)
        {
            exportProfile.Parameters.Clear();
            foreach (ListViewItem listParameter in settingsListView.Items)
            {
                var para = new Parameter
                {
                    ParameterName = listParameter.SubItems[0].Text,
                    BIP = listParameter.SubItems[1].Text == "Built In Parameter",
                    Instance = listParameter.SubItems[2].Text == "Instance",
                };
                exportProfile.Parameters.Add(para);
            }
        }

        private void LoadExportProfilesToComboBox()
        {
            // Rebuilt from the settings in stored order, so combo box index i always matches
            // profile i.
            selectSettingsComboBox.Items.Clear();
            foreach (var profile in AppSettings.GetSettings().ExportToExcelProfiles)
            {
                selectSettingsComboBox.Items.Add(
                    new ComboBoxItem()
                    {
                        Text = profile.Name,
                        Value = profile.ID
                    }
                );
            }
        }

        static UIApplication GetApp()
        {
            return staticApp;
        }
        private bool closed;
        private void ChildFormClosed(object sender, FormClosedEventArgs e)
        {
            closed = true;
        }
        /// <summary>
        /// Picks the element for the picker: the element from the previous pick first, then the
        /// first element selected in the active document, and otherwise none.
        /// </summary>
        private void addParamButton_Click(object sender, EventArgs e)
        {
            AddParameter selectParameterFrom;
            if (lastElemId != null)
                selectParameterFrom = new AddParameter(GetApp(), lastElemId.Value);
            else if (app.ActiveUIDocument.Selection.GetElementIds().Count > 0)
                selectParameterFrom = new AddParameter(GetApp(), app.ActiveUIDocument.Selection.GetElementIds().First().IntegerValue);
            else
                selectParameterFrom = new AddParameter(GetApp());

            // The picker is shown modeless. The loop below sleeps 1 ms and pumps messages until
            // FormClosed sets closed, so both windows stay responsive while this method waits for
            // the result.
            selectParameterFrom.FormClosed += new FormClosedEventHandler(ChildFormClosed);
            selectParameterFrom.Show();
            //Sittning in a loop so that the child wait's for the parent window
            while (!closed)
            {
                System.Threading.Thread.Sleep(1);
                System.Windows.Forms.Application.DoEvents();
            }
            // Reset so the next Add parameter click waits again.
            closed = false;
            this.Focus();
            lastElemId = selectParameterFrom.elemId;

            // A row is added only when the picker returns a name. It is shown in the view only and
            // reaches the profile when SaveParameters runs.
            if (string.IsNullOrEmpty(selectParameterFrom.parameterName) == false)
            {
                var paraName = selectParameterFrom.parameterName;
                var built = selectParameterFrom.BuiltInPara ? "Built In Parameter" : "Project Parameter";
                var instance = selectParameterFrom.Instance ? "Instance" : "Type";
                var itemArray = new[] { paraName, built, instance };

                settingsListView.BeginUpdate();
                settingsListView.Items.Add(new ListViewItem(itemArray));
                settingsListView.EndUpdate();
            }
        }

        private void removeParamButton_Click(object sender, EventArgs e)
        {
            // Acts only when exactly one row is selected; the list view has MultiSelect turned
            // off.
            if (settingsListView.SelectedItems.Count == 1)
                settingsListView.Items.Remove(settingsListView.SelectedItems[0]);
        }

        private void browseTemplateButton_Click(object sender, EventArgs e)
        {
            //Create template folder
            var templateDir = CreateTemplateFolder();

            // The path chosen here only goes into the text box. It reaches the profile on a
            // profile switch or on Save.
            OpenFileDialog op = new OpenFileDialog();
            op.InitialDirectory = templateDir;
            op.Filter = "Excel files (*.xltx)|*.xltx;*.xlsx|All files (*.*)|*.*";
            op.FilterIndex = 1;
            op.RestoreDirectory = true;
            if (op.ShowDialog() == DialogResult.OK)
            {
                //Get the path of specified file
                templatePathTextBox.Text = op.FileName;
            }
        }

        /// <summary>
        /// Returns the template subfolder of the user's Documents folder and creates it, along with
        /// any missing parent folders, if it does not exist.
        /// </summary>
        private string CreateTemplateFolder()
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dir = Path.Combine(dir, @"BelvezoQTO\Templates");
            if (Directory.Exists(dir) == false)
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            //If the active profile is not the last selected save settings to that profile
            if (shownExportProfile != Guid.Empty)
            {
                var exportProfile = AppSettings.GetSettings().ExportToExcelProfiles.First(p => p.ID == shownExportProfile);
                exportProfile.TemplatePath = templatePathTextBox.Text;
                exportProfile.Name = exportNameTextBox.Text;
                SaveParameters(exportProfile);
            }

            AppSettings.EnsureSettingsExists().UpdateSetting();
            this.Close();
        }

        ListViewItem _itemDnD = null;

        private void settingsListView_MouseDown(object sender, MouseEventArgs e)
        {
            // Records the row under the cursor as the drag source; null when the press is on empty
            // space, which disables the move and up handlers.
            _itemDnD = settingsListView.GetItemAt(e.X, e.Y);
        }

        private void settingsListView_MouseMove(object sender, MouseEventArgs e)
        {
            if (_itemDnD == null)
                return;

            this.Cursor = Cursors.Hand;

            // Windows Explorer-Style auto scrolling
            int iY = Math.Min(e.Y, settingsListView.Items[settingsListView.Items.Count - 1].GetBounds(ItemBoundsPortion.Entire).Bottom - 1);

            // Which item should the dragged one be dropped on?
            var _itemDnR = settingsListView.GetItemAt(0, iY);
            if (_itemDnR == null)
                return;

            System.Drawing.Rectangle dragR = _itemDnR.GetBounds(ItemBoundsPortion.Entire);

            // The upper half of the target row draws the marker before it and the lower half after
            // it. For a row with top 40 and height 20, a Y of 49 means before and 50 means after.
            if (e.Y < dragR.Top + (dragR.Height / 2))
            {
                settingsListView.LineBefore = _itemDnR.Index;
                settingsListView.LineAfter = -1;
            }
            else
            {
                settingsListView.LineBefore = -1;
                settingsListView.LineAfter = _itemDnR.Index;
            }
            settingsListView.Invalidate();
        }

        private void settingsListView_MouseUp(object sender, MouseEventArgs e)
        {
            if (_itemDnD == null)
                return;

            try
            {
                // Windows Explorer-Style auto scrolling:
                int iY = Math.Min(e.Y, settingsListView.Items[settingsListView.Items.Count - 1].GetBounds(ItemBoundsPortion.Entire).Bottom - 1);

                // Which item should the dragged one be dropped on?
                var _itemDnR = settingsListView.GetItemAt(0, iY);
                if (_itemDnR == null)
                    return;
                // Uses the same half-height rule as the move handler, so the drop lands where the
                // marker was drawn.
                System.Drawing.Rectangle dragR = _itemDnR.GetBounds(ItemBoundsPortion.Entire);

                bool InsertBefore;
                if (e.Y < dragR.Top + (dragR.Height / 2))
                    InsertBefore = true;
                else
                    InsertBefore = false;

                if (_itemDnD != _itemDnR)
                {
                    // Remove and reinsert the dragged item
                    if (InsertBefore)
                    {
                        // The target's Index is read after the removal, so it already reflects the
                        // shift. For example, dragging A onto the lower half of C in A,B,C,D
                        // removes A, C becomes index 1, and inserting at 2 gives B,C,A,D.
                        settingsListView.Items.Remove(_itemDnD);
                        settingsListView.Items.Insert(_itemDnR.Index, _itemDnD);
                    }
                    else
                    {
                        settingsListView.Items.Remove(_itemDnD);
                        settingsListView.Items.Insert(_itemDnR.Index + 1, _itemDnD);
                    }
                }
                settingsListView.LineAfter = settingsListView.LineBefore = -1;
                settingsListView.Invalidate();
            }
            finally
            {
                // Runs on every exit, including the early return, so the next mouse move does not
                // continue a finished drag.
                _itemDnD = null;
                this.Cursor = Cursors.Default;
            }
        }

        private void copyTemplateButton_Click(object sender, EventArgs e)
        {
            //Create template folder
            var templateDir = CreateTemplateFolder();

            SaveFileDialog sfd = new SaveFileDialog
            {
                InitialDirectory = templateDir,
                Title = @"Save file:",
                Filter = @"Excel files (*.xltx)|*.xltx;*.xlsx|All files (*.*)|*.*",
                FilterIndex = 1,
                RestoreDirectory = true
            };

            var fullFilePath = templatePathTextBox.Text;
            // Check if the file exists.
            if (!File.Exists(fullFilePath))
            {
                System.Windows.Forms.MessageBox.Show("File doesn't exist!");
                return;
            }

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                if (sfd.FileName != "")
                {
                    // Only the chosen file's full path is used; the file is not opened, so
                    // picking the template itself leaves it as it is.
                    string savePath = Path.GetFullPath(sfd.FileName);

                    // File.Copy throws IOException when the source and destination are the same
                    // file, so a copy onto itself is skipped. The comparison is case-insensitive
                    // to match Windows paths.
                    if (string.Equals(Path.GetFullPath(fullFilePath), Path.GetFullPath(savePath), StringComparison.OrdinalIgnoreCase))
                        return;

                    //We use the File.Copy method 
                    //Last Parameter/True specify if you want to overwrite the destination file if already exists.
                    File.Copy(fullFilePath, savePath, true);

                    // Points the profile at the new copy once the controls are saved.
                    templatePathTextBox.Text = savePath;
                }
            }
        }

        private void openTemplateButton_Click(object sender, EventArgs e)
        {
            //https://docs.microsoft.com/en-UK/office/vba/api/excel.workbooks.open

            //Open the file
            Microsoft.Office.Interop.Excel.Application oXLApp = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
            try
            {
                // Suppresses Excel prompts during the open and the save-as, and is turned back on
                // before the window is shown.
                oXLApp.DisplayAlerts = false;
                var oWB = oXLApp.Workbooks.Open(templatePathTextBox.Text);

                //If a template that is a type Work book is selected a popup will appear asking me save it as template
                var filePath = Path.Combine(Path.GetDirectoryName(templatePathTextBox.Text), Path.GetFileNameWithoutExtension(templatePathTextBox.Text));
                // Saves the workbook as an Open XML template beside the original under the same
                // base name. The file format passed here decides the file type, because the path
                // has no extension.
                oWB.SaveAs(filePath, Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLTemplate,
                    AccessMode: Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange,
                    ConflictResolution: Microsoft.Office.Interop.Excel.XlSaveConflictResolution.xlLocalSessionChanges);
            }
            catch (Exception ex)
            {
                // Any open or save failure is only logged. Excel is still made visible below,
                // without the workbook if the open failed.
                LogCrap.LogFront.Log.Warning(string.Format("(?) {0}", ex));
            }

            oXLApp.DisplayAlerts = true;
            oXLApp.Visible = true;
        }
    }

}
