// Stands in for Excel's Application, Workbooks and Window (Excel is a host program reached through
// COM interop, not rebuilt here). Everything is kept in memory; Instances is stand-in only.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        /// <summary>Stand-in only: every Application created in this process, so a test can find what a command wrote.</summary>
        public static readonly List<Application> Instances = new List<Application>();

        internal Workbook activeWorkbook;
        internal int bookCount;

        public Application()
        {
            Workbooks = new Workbooks(this);
            lock (Instances) Instances.Add(this);
        }

        public Workbooks Workbooks { get; }
        public bool ScreenUpdating { get; set; } = true;
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; } = true;

        public Workbook ActiveWorkbook => activeWorkbook;
        public Window ActiveWindow => activeWorkbook?.window;

        /// <summary>The selected range of the active sheet; null when no workbook is open.</summary>
        public dynamic Selection => activeWorkbook?.activeSheet?.Selected;

        public Range Union(Range Arg1, Range Arg2)
        {
            var areas = new List<Range>(Arg1.Areas);
            areas.AddRange(Arg2.Areas);
            return new Range(areas);
        }
    }

    public class Workbooks : IEnumerable
    {
        readonly Application app;
        readonly List<Workbook> books = new List<Workbook>();

        internal Workbooks(Application app) { this.app = app; }

        public int Count => books.Count;
        public IEnumerator GetEnumerator() => books.GetEnumerator();

        /// <summary>A new workbook with one sheet; a template path that does not exist throws, like Excel.</summary>
        public Workbook Add(object Template = null)
        {
            var name = "Book";
            if (Template is string path)
            {
                if (!File.Exists(path)) throw new COMException("Sorry, we couldn't find " + path + ".");
                name = Path.GetFileNameWithoutExtension(path);
            }
            return Opened(new Workbook(app, name + ++app.bookCount, null));
        }

        public Workbook Open(string Filename)
        {
            if (!File.Exists(Filename)) throw new COMException("Sorry, we couldn't find " + Filename + ".");
            return Opened(new Workbook(app, Path.GetFullPath(Filename), Filename));
        }

        Workbook Opened(Workbook book)
        {
            books.Add(book);
            book.Sheets.Add();
            book.Activate();
            return book;
        }
    }

    public class Window
    {
        public Application Application { get; internal set; }
        public int SplitRow { get; set; }
        public bool FreezePanes { get; set; }
    }
}
