// Stands in for Excel's Worksheet, Outline and Shapes (Excel is a host program reached through COM
// interop, not rebuilt here). Cells and formats are kept in memory; Formats is stand-in only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class _Worksheet
    {
        internal const int MaxRows = 1048576, MaxColumns = 16384;
        internal readonly _Workbook book;
        internal readonly Dictionary<(int, int), object> cells = new Dictionary<(int, int), object>();
        internal Range selected;

        internal _Worksheet(_Workbook book, string name)
        {
            this.book = book;
            Name = name;
            Cells = new Range(this, 1, 1, MaxRows, MaxColumns, Range.Kind.Cells);
            Outline = new Outline(this);
            Shapes = new Shapes();
        }

        /// <summary>
        /// Stand-in only: formats set on ranges, keyed by the range's A1 address and the property, e.g.
        /// "$2:$2 Interior.Color", "$A$3:$O$3 Borders.xlEdgeBottom.Weight", "$4:$4 OutlineLevel", "$4:$4 Hidden",
        /// "$A:$A ColumnWidth", "$1:$1 RowHeight".
        /// </summary>
        public readonly Dictionary<string, object> Formats = new Dictionary<string, object>();

        public string Name { get; set; }
        public Application Application => book.app;
        public Range Cells { get; }
        public Range Rows => new Range(this, 1, 1, MaxRows, MaxColumns, Range.Kind.Rows);
        /// <summary>Used as Range["A3:O3"] or Range[cell1, cell2].</summary>
        public Range Range => Cells;
        public Range get_Range(object Cell1, object Cell2 = null) => Cells[Cell1, Cell2];
        public Outline Outline { get; }
        public Shapes Shapes { get; }
        internal Range Selected => selected ?? (selected = Cells[1, 1]);

        /// <summary>From the first to the last cell holding a value; A1 on an empty sheet.</summary>
        public Range UsedRange
        {
            get
            {
                if (cells.Count == 0) return Cells[1, 1];
                var keys = cells.Keys.ToList();
                return new Range(this, keys.Min(k => k.Item1), keys.Min(k => k.Item2),
                    keys.Max(k => k.Item1), keys.Max(k => k.Item2), Range.Kind.Cells);
            }
        }

        public void Activate()
        {
            book.activeSheet = (Worksheet)this;
            book.Activate();
        }
    }

    public class Worksheet : _Worksheet
    {
        internal Worksheet(_Workbook book, string name) : base(book, name) { }
    }

    public class Outline
    {
        readonly _Worksheet sheet;
        internal Outline(_Worksheet sheet) { this.sheet = sheet; }

        public XlSummaryRow SummaryRow { get; set; }

        /// <summary>Hides the grouped rows whose outline level is above RowLevels and shows the others.</summary>
        public object ShowLevels(object RowLevels = null, object ColumnLevels = null)
        {
            foreach (var key in sheet.Formats.Keys.Where(k => k.EndsWith(" OutlineLevel")).ToList())
                sheet.Formats[key.Replace(" OutlineLevel", " Hidden")] = (int)sheet.Formats[key] > Convert.ToInt32(RowLevels);
            return true;
        }
    }

    public class Shapes : IEnumerable
    {
        readonly List<Shape> shapes = new List<Shape>();

        public int Count => shapes.Count;
        public IEnumerator GetEnumerator() => shapes.GetEnumerator();

        public Shape AddPicture(string Filename, Core.MsoTriState LinkToFile, Core.MsoTriState SaveWithDocument,
            float Left, float Top, float Width, float Height)
        {
            if (!File.Exists(Filename)) throw new COMException("The specified file wasn't found.");
            var shape = new Shape { Name = "Picture " + (shapes.Count + 1), Left = Left, Top = Top, Width = Width, Height = Height };
            shapes.Add(shape);
            return shape;
        }
    }

    public class Shape
    {
        public string Name { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }
}
