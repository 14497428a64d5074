/*
 * Builds a fixed-size warning dialog in code. The caller reads showagain once the dialog has
 * closed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SelectIdInExcel.Forms
{
    /// <summary>
    /// Warns that more than 20 cells are selected in Excel; showagain tells whether to warn again.
    /// </summary>
    public class ErrorBoxExcelUpdater : Form
    {
        /// <summary>
        /// Keeps its initial true until the form closes. Only then is it copied from the check box,
        /// so reading it earlier gives the initial value.
        /// </summary>
        public bool showagain = true;

        public ErrorBoxExcelUpdater()
        {
            Text = "BelvezoQTO";
            ClientSize = new Size(360, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;

            var label = new Label { Text = "More than 20 cells are selected in Excel. Only the first 20 cells of each area are looked up in Revit.", Location = new Point(12, 12), Size = new Size(336, 50) };
            var again = new CheckBox { Text = "Show this message again", Checked = true, Location = new Point(12, 70), Size = new Size(250, 24) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(272, 104) };
            Controls.AddRange(new Control[] { label, again, ok });
            AcceptButton = ok;
            // Runs on every close, by OK or by the title-bar button, so the check box state is
            // kept either way.
            FormClosed += (s, e) => showagain = again.Checked;
        }
    }
}
