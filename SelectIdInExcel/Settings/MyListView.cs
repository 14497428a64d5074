using System.Drawing;
using System.Windows.Forms;

namespace SelectIdInExcel.Settings
{
    /// <summary>
    /// A ListView that draws the drop line before item LineBefore or after item LineAfter (-1 for
    /// none) while a row is dragged.
    /// </summary>
    public class MyListView : ListView
    {
        private const int WM_PAINT = 0x000F;

        public int LineBefore { get; set; } = -1;
        public int LineAfter { get; set; } = -1;

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg != WM_PAINT) return;

            int y;
            if (LineBefore >= 0 && LineBefore < Items.Count)
                y = Items[LineBefore].GetBounds(ItemBoundsPortion.Entire).Top;
            else if (LineAfter >= 0 && LineAfter < Items.Count)
                y = Items[LineAfter].GetBounds(ItemBoundsPortion.Entire).Bottom;
            else
                return;

            using (var g = CreateGraphics())
            using (var pen = new Pen(Color.Black, 2))
            {
                g.DrawLine(pen, 0, y, ClientSize.Width, y);
            }
        }
    }
}
