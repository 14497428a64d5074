using System.Drawing;
using System.Windows.Forms;

namespace ExcelTest2
{
    /// <summary>
    /// Asks which height the wall areas take: Yes for the room's "Unbounded Height", No for the
    /// wall's "Unconnected Height".
    /// </summary>
    public class HeightAsk : Form
    {
        public HeightAsk()
        {
            Text = "Wall height";
            ClientSize = new Size(360, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;

            var label = new Label { Text = "Use the room's height for the wall areas?\r\n(No uses each wall's own height.)", Location = new Point(12, 12), Size = new Size(336, 50) };
            var yes = new Button { Text = "Yes", DialogResult = DialogResult.Yes, Location = new Point(192, 82) };
            var no = new Button { Text = "No", DialogResult = DialogResult.No, Location = new Point(273, 82) };
            Controls.AddRange(new Control[] { label, yes, no });
        }
    }
}
