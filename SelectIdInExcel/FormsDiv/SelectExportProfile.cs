/*
 * Fills the list box from AppSettings when the dialog is constructed, so profiles added later
 * appear only in a new dialog. Rows follow the order of ExportToExcelProfiles, so selectedIndex
 * indexes that list directly.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SelectIdInExcel.FormsDiv
{
    /// <summary>
    /// Lists the stored export profiles by name; selectedIndex is the chosen profile's index, -1
    /// when the dialog is closed without a choice.
    /// </summary>
    public class SelectExportProfile : Form
    {
        public int selectedIndex = -1;

        public SelectExportProfile()
        {
            Text = "Select export profile";
            ClientSize = new Size(300, 260);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;

            var profiles = new ListBox { Location = new Point(12, 12), Size = new Size(276, 200) };
            foreach (var profile in AppSettings.GetSettings().ExportToExcelProfiles) profiles.Items.Add(profile.Name);
            var export = new Button { Text = "Export", Location = new Point(213, 224) };
            Controls.Add(profiles);
            Controls.Add(export);

            void Choose()
            {
                // With no row selected, both Export and a double-click do nothing and the dialog
                // stays open.
                if (profiles.SelectedIndex == -1) return;
                selectedIndex = profiles.SelectedIndex;
                // Setting DialogResult on a modally shown form closes it.
                DialogResult = DialogResult.OK;
            }
            export.Click += (s, e) => Choose();
            profiles.DoubleClick += (s, e) => Choose();
        }
    }
}
