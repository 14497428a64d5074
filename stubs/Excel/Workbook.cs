// Stands in for Excel's Workbook and Sheets (Excel is a host program reached through COM interop,
// not rebuilt here). Workbooks live in memory; SaveAs writes a file.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public class _Workbook
    {
        internal readonly Application app;
        internal readonly Window window;
        internal Worksheet activeSheet;
        string source; // the file the workbook was opened from, if any

        internal _Workbook(Application app, string fullName, string source)
        {
            this.app = app;
            window = new Window { Application = app };
            FullName = fullName;
            this.source = source;
            Sheets = new Sheets(this);
        }

        public string FullName { get; private set; }
        public Sheets Sheets { get; }
        public Sheets Worksheets => Sheets;
        public dynamic ActiveSheet => activeSheet;

        public void Activate() { app.activeWorkbook = (Workbook)this; }

        /// <summary>
        /// Writes the workbook to Filename, adding the format's extension when the name has none. A workbook
        /// opened from a file is written as that file's content; a new one as its active sheet's cells,
        /// one tab-separated line per row.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat = null,
            XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange, object ConflictResolution = null)
        {
            var path = (string)Filename;
            if (Path.GetExtension(path) == "" && FileFormat is XlFileFormat.xlOpenXMLTemplate) path += ".xltx";
            if (source != null)
                File.WriteAllBytes(path, File.ReadAllBytes(source));
            else
            {
                var used = activeSheet.UsedRange;
                File.WriteAllLines(path, Enumerable.Range(used.r1, used.r2 - used.r1 + 1).Select(r => string.Join("\t",
                    Enumerable.Range(used.c1, used.c2 - used.c1 + 1).Select(c => activeSheet.Cells[r, c].Value))));
            }
            FullName = source = Path.GetFullPath(path);
        }
    }

    public class Workbook : _Workbook
    {
        internal Workbook(Application app, string fullName, string source) : base(app, fullName, source) { }
    }

    public class Sheets : IEnumerable
    {
        readonly _Workbook book;
        readonly List<Worksheet> sheets = new List<Worksheet>();
        int made;

        internal Sheets(_Workbook book) { this.book = book; }

        public int Count => sheets.Count;
        public IEnumerator GetEnumerator() => sheets.GetEnumerator();

        /// <summary>A new sheet before the active one, made active, like Excel.</summary>
        public dynamic Add()
        {
            var sheet = new Worksheet(book, "Sheet" + ++made);
            var at = sheets.IndexOf(book.activeSheet);
            sheets.Insert(at < 0 ? sheets.Count : at, sheet);
            book.activeSheet = sheet;
            return sheet;
        }
    }
}
