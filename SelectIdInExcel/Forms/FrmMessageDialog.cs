using System.Drawing;
using System.Windows.Forms;

namespace SelectIdInExcel.Forms
{
    /// <summary>
    /// A message with one button that closes the dialog; the button reads "OK" when no text is given.
    /// </summary>
    public class FrmMessageDialog : Form
    {
        public FrmMessageDialog(string message, string buttonText)
        {
            Text = "BelvezoQTO";
            ClientSize = new Size(360, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;

            var label = new Label { Text = message, Location = new Point(12, 12), Size = new Size(336, 90) };
            var button = new Button { Text = buttonText ?? "OK", DialogResult = DialogResult.OK, Location = new Point(272, 112) };
            Controls.Add(label);
            Controls.Add(button);
            AcceptButton = button;
        }
    }
}
