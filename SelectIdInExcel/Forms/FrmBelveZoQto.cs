/*
 * A setup dialog built entirely in code. Each given version string becomes a ticked entry, and Res
 * reads the ticked ones back after the dialog is shown.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SelectIdInExcel.Forms
{
    /// <summary>
    /// First-run dialog of the installers: the Revit versions to install into, all ticked at start.
    /// OK accepts; Cancel or closing declines.
    /// </summary>
    public class FrmBelveZoQto : Form
    {
        /// <summary>
        /// Its items are the caller's version strings, so Res can cast the checked items back to
        /// string.
        /// </summary>
        private readonly CheckedListBox versionsList;

        public FrmBelveZoQto(List<string> versions)
        {
            Text = "BelvezoQTO setup";
            ClientSize = new Size(320, 260);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;

            var label = new Label { Text = "Install BelvezoQTO for these Revit versions:", Location = new Point(12, 12), Size = new Size(296, 20) };
            // CheckOnClick toggles a tick with a single click, instead of needing one click to
            // select and another to tick.
            versionsList = new CheckedListBox { Location = new Point(12, 36), Size = new Size(296, 170), CheckOnClick = true };
            // Rows keep the caller's order, and duplicate strings appear as separate rows.
            foreach (var version in versions) versionsList.Items.Add(version, true);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, 222) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(233, 222) };
            Controls.AddRange(new Control[] { label, versionsList, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The ticked version names.
        /// </summary>
        public List<string> Res
        {
            // Read live from the list, so it gives the ticks at the moment of the call, also after
            // Cancel. The dialog result tells whether the choice was accepted.
            get { return versionsList.CheckedItems.Cast<string>().ToList(); }
        }
    }
}
