// Stands in for Excel's Range and its Font, Interior and Borders (Excel is a host program reached through
// COM interop, not rebuilt here). A range is a rectangle of one sheet's in-memory cells, or a union of them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.Office.Interop.Excel
{
    public class Range
    {
        internal enum Kind { Cells, Rows, Columns }

        internal readonly _Worksheet sheet;
        internal readonly int r1, c1, r2, c2; // 1-based, inclusive
        readonly Kind kind;                   // what Count and a single index step over
        readonly List<Range> areas;           // set on a union only

        internal Range(_Worksheet sheet, int r1, int c1, int r2, int c2, Kind kind)
        {
            this.sheet = sheet;
            this.r1 = Math.Min(r1, r2); this.r2 = Math.Max(r1, r2);
            this.c1 = Math.Min(c1, c2); this.c2 = Math.Max(c1, c2);
            this.kind = kind;
        }

        internal Range(List<Range> areas) : this(areas[0].sheet, areas[0].r1, areas[0].c1, areas[0].r2, areas[0].c2, Kind.Cells)
        {
            this.areas = areas;
        }

        /// <summary>
        /// [row, column] is a cell counted from the top-left; [n] the n-th row, column or cell (row by row);
        /// ["A3:O3"] or ["3:5"] an address on the sheet; [range1, range2] the block spanning both.
        /// </summary>
        public Range this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                if (RowIndex is Range a)
                {
                    var b = ColumnIndex as Range ?? a;
                    return new Range(sheet, Math.Min(a.r1, b.r1), Math.Min(a.c1, b.c1), Math.Max(a.r2, b.r2), Math.Max(a.c2, b.c2), Kind.Cells);
                }
                if (RowIndex is string address) return Parse(address);
                int i = Convert.ToInt32(RowIndex) - 1;
                if (ColumnIndex != null && !(ColumnIndex is Missing))
                    return Cell(r1 + i, c1 + Convert.ToInt32(ColumnIndex) - 1);
                if (kind == Kind.Rows) return new Range(sheet, r1 + i, c1, r1 + i, c2, Kind.Rows);
                if (kind == Kind.Columns) return new Range(sheet, r1, c1 + i, r2, c1 + i, Kind.Columns);
                int width = c2 - c1 + 1;
                return Cell(r1 + i / width, c1 + i % width);
            }
        }

        /// <summary>One cell's value, or a 1-based [row, column] array for several cells, like Excel.</summary>
        public dynamic Value
        {
            get
            {
                if (r1 == r2 && c1 == c2) return Get(r1, c1);
                var values = Array.CreateInstance(typeof(object), new[] { r2 - r1 + 1, c2 - c1 + 1 }, new[] { 1, 1 });
                for (int r = r1; r <= r2; r++)
                    for (int c = c1; c <= c2; c++)
                        values.SetValue(Get(r, c), r - r1 + 1, c - c1 + 1);
                return values;
            }
            set
            {
                // A 2D array is written from the top-left cell as far as both reach; anything else goes in every cell.
                var values = value as Array;
                for (int r = r1; r <= r2; r++)
                    for (int c = c1; c <= c2; c++)
                    {
                        if (values == null) Set(r, c, value);
                        else if (r - r1 < values.GetLength(0) && c - c1 < values.GetLength(1))
                            Set(r, c, values.GetValue(r - r1 + values.GetLowerBound(0), c - c1 + values.GetLowerBound(1)));
                    }
            }
        }

        public dynamic Value2 { get => Value; set => Value = value; }

        public int Count => Areas.Sum(a => a.kind == Kind.Rows ? a.r2 - a.r1 + 1
            : a.kind == Kind.Columns ? a.c2 - a.c1 + 1 : (a.r2 - a.r1 + 1) * (a.c2 - a.c1 + 1));

        public IEnumerable<Range> Areas => areas ?? new List<Range> { this };
        public Range Cells => new Range(sheet, r1, c1, r2, c2, Kind.Cells);
        public Range Rows => new Range(sheet, r1, c1, r2, c2, Kind.Rows);
        public Range Columns => new Range(sheet, r1, c1, r2, c2, Kind.Columns);
        public Range EntireRow => new Range(sheet, r1, 1, r2, _Worksheet.MaxColumns, Kind.Rows);

        public Font Font => new Font { range = this };
        public Interior Interior => new Interior { range = this };
        public Borders Borders => new Borders { range = this };

        public dynamic RowHeight
        {
            get => RowPoints(r1);
            set { for (int r = r1; r <= r2; r++) sheet.Formats[RowAddress(r) + " RowHeight"] = Convert.ToDouble(value); }
        }

        /// <summary>Distance in points from the sheet's left edge, from the column widths (default 8.43 characters).</summary>
        public double Left => Enumerable.Range(1, c1 - 1).Sum(c =>
            Math.Round(Convert.ToDouble(sheet.Formats.TryGetValue(ColumnAddress(c) + " ColumnWidth", out var w) ? w : 8.43) * 7 + 5) * 0.75);

        /// <summary>Distance in points from the sheet's top edge, from the row heights (default 15 points).</summary>
        public double Top => Enumerable.Range(1, r1 - 1).Sum(RowPoints);

        public object Select()
        {
            sheet.selected = this;
            return true;
        }

        /// <summary>Sets each column's width to its longest text in this range, in characters.</summary>
        public object AutoFit()
        {
            foreach (var column in sheet.cells.Where(k => k.Key.Item1 >= r1 && k.Key.Item1 <= r2 && k.Key.Item2 >= c1 && k.Key.Item2 <= c2)
                         .GroupBy(k => k.Key.Item2))
                sheet.Formats[ColumnAddress(column.Key) + " ColumnWidth"] = (double)column.Max(k => k.Value.ToString().Length);
            return true;
        }

        /// <summary>Raises the outline level of the range's rows by one (a row outside any group is level 1).</summary>
        public object Group()
        {
            for (int r = r1; r <= r2; r++)
            {
                var key = RowAddress(r) + " OutlineLevel";
                sheet.Formats[key] = (sheet.Formats.TryGetValue(key, out var level) ? (int)level : 1) + 1;
            }
            return true;
        }

        /// <summary>The A1 address with absolute rows and columns, e.g. "$A$1:$B$3", areas joined by commas.</summary>
        public string get_AddressLocal(object RowAbsolute = null, object ColumnAbsolute = null,
            XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null)
        {
            return string.Join(",", Areas.Select(a => a.Address));
        }

        string Address =>
            c1 == 1 && c2 == _Worksheet.MaxColumns ? "$" + r1 + ":$" + r2
            : r1 == 1 && r2 == _Worksheet.MaxRows ? ColumnName(c1) + ":" + ColumnName(c2)
            : r1 == r2 && c1 == c2 ? ColumnName(c1) + "$" + r1
            : ColumnName(c1) + "$" + r1 + ":" + ColumnName(c2) + "$" + r2;

        static string RowAddress(int r) => "$" + r + ":$" + r;
        static string ColumnAddress(int c) => ColumnName(c) + ":" + ColumnName(c);

        static string ColumnName(int c)
        {
            var name = "";
            for (; c > 0; c = (c - 1) / 26) name = (char)('A' + (c - 1) % 26) + name;
            return "$" + name;
        }

        double RowPoints(int r) => Convert.ToDouble(sheet.Formats.TryGetValue(RowAddress(r) + " RowHeight", out var h) ? h : 15.0);

        Range Cell(int r, int c) => new Range(sheet, r, c, r, c, Kind.Cells);

        Range Parse(string address)
        {
            var ends = address.Split(':').Select(part =>
            {
                part = part.Replace("$", "");
                int i = 0, column = 0;
                for (; i < part.Length && char.IsLetter(part[i]); i++) column = column * 26 + char.ToUpperInvariant(part[i]) - 'A' + 1;
                return (row: i < part.Length ? int.Parse(part.Substring(i)) : 0, column);
            }).ToList();
            var (first, last) = (ends[0], ends[ends.Count - 1]);
            if (first.column == 0) return new Range(sheet, first.row, 1, last.row, _Worksheet.MaxColumns, Kind.Rows);
            if (first.row == 0) return new Range(sheet, 1, first.column, _Worksheet.MaxRows, last.column, Kind.Columns);
            return new Range(sheet, first.row, first.column, last.row, last.column, Kind.Cells);
        }

        object Get(int r, int c) => sheet.cells.TryGetValue((r, c), out var v) ? v : null;

        /// <summary>Excel keeps numbers as doubles, and an empty string leaves the cell empty.</summary>
        void Set(int r, int c, object v)
        {
            if (v == null || v as string == "") { sheet.cells.Remove((r, c)); return; }
            var code = Type.GetTypeCode(v.GetType());
            sheet.cells[(r, c)] = code >= TypeCode.SByte && code <= TypeCode.Decimal ? Convert.ToDouble(v) : v;
        }

        internal object GetFormat(string name) => sheet.Formats.TryGetValue(Address + " " + name, out var v) ? v : null;

        internal void SetFormat(string name, object v)
        {
            foreach (var a in Areas) sheet.Formats[a.Address + " " + name] = v;
        }
    }

    public class Font
    {
        internal Range range;
        public dynamic Color { get => range.GetFormat("Font.Color"); set => range.SetFormat("Font.Color", value); }
        public dynamic Bold { get => range.GetFormat("Font.Bold"); set => range.SetFormat("Font.Bold", value); }
    }

    public class Interior
    {
        internal Range range;
        public dynamic Color { get => range.GetFormat("Interior.Color"); set => range.SetFormat("Interior.Color", value); }
    }

    public class Borders
    {
        internal Range range;
        public Border this[XlBordersIndex Index] => new Border { range = range, name = "Borders." + Index + ".Weight" };
    }

    public class Border
    {
        internal Range range;
        internal string name;
        public dynamic Weight { get => range.GetFormat(name); set => range.SetFormat(name, value); }
    }
}
