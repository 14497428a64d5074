/*
 * Collects every top-level window whose class is XLMAIN. For each one, it finds the first EXCEL7
 * child and asks AccessibleObjectFromWindow for that pane's Excel Window, whose Application is
 * yielded. The enumerator is lazy: each foreach scans the windows again and resolves applications
 * only as they are consumed, and TopMostInstance stops after the first. A main window without a
 * workbook pane, or whose object model can't be obtained, is skipped without an error. ClassName
 * is also used by GetActiveWindowClass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Excel = Microsoft.Office.Interop.Excel;

namespace SelectIdInExcel
{
    /// <summary>
    /// The running Excel applications, found through their main windows (class XLMAIN) in Windows'
    /// z-order, topmost first; each window's workbook pane (class EXCEL7) hands out its Excel
    /// object model.
    /// </summary>
    class ExcelAppHandler : IEnumerable<Excel.Application>
    {
        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        [DllImport("oleacc.dll")]
        private static extern int AccessibleObjectFromWindow(IntPtr hwnd, uint dwObjectID, byte[] riid, [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);

        /// <summary>
        /// This object id asks AccessibleObjectFromWindow for the host program's native object
        /// model, not an accessibility object.
        /// </summary>
        private const uint OBJID_NATIVEOM = 0xFFFFFFF0;
        private static readonly Guid IID_IDispatch = new Guid("00020400-0000-0000-C000-000000000046");

        internal static string ClassName(IntPtr hWnd)
        {
            // Class names longer than 255 characters are cut off; the XLMAIN and EXCEL7
            // comparisons fit well within that.
            var name = new StringBuilder(256);
            GetClassName(hWnd, name, name.Capacity);
            return name.ToString();
        }

        /// <summary>
        /// The Excel application whose window is on top, or null when none runs.
        /// </summary>
        public Excel.Application TopMostInstance
        {
            get
            {
                foreach (var app in this) return app;
                return null;
            }
        }

        public IEnumerator<Excel.Application> GetEnumerator()
        {
            var mainWindows = new List<IntPtr>();
            // Returning true keeps the enumeration going over every top-level window. Handles are
            // only collected inside the callback and resolved afterwards.
            EnumWindows((hWnd, l) => { if (ClassName(hWnd) == "XLMAIN") mainWindows.Add(hWnd); return true; }, IntPtr.Zero);

            foreach (var mainWindow in mainWindows)
            {
                var app = FromMainWindow(mainWindow);
                if (app != null) yield return app;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static Excel.Application FromMainWindow(IntPtr mainWindow)
        {
            var pane = IntPtr.Zero;
            // Returning false stops at the first EXCEL7 child. An Excel with several workbook
            // windows is therefore reached through whichever pane comes first. The lambda captures
            // pane to hand the handle out.
            EnumChildWindows(mainWindow, (hWnd, l) => { if (ClassName(hWnd) != "EXCEL7") return true; pane = hWnd; return false; }, IntPtr.Zero);
            if (pane == IntPtr.Zero) return null;

            // A negative HRESULT means failure, and the instance is then skipped instead of
            // throwing.
            if (AccessibleObjectFromWindow(pane, OBJID_NATIVEOM, IID_IDispatch.ToByteArray(), out object window) < 0) return null;
            // Casts the returned IDispatch to Excel's Window; its Application is the whole running
            // instance.
            return ((Excel.Window)window).Application;
        }
    }

    static class GetActiveWindowClass
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// True when the foreground window is an Excel main window.
        /// </summary>
        public static bool IsExcelInFocus()
        {
            // Only the foreground window's own class is compared, so any foreground window of
            // another class gives false, even one shown by Excel.
            return ExcelAppHandler.ClassName(GetForegroundWindow()) == "XLMAIN";
        }
    }
}
