/*
 * Keeps the selection in Revit and the selection in Excel in step, using Excel through COM
 * interop. A background thread polls Excel every 500 ms, compares the current Excel cell address
 * and the joined Revit element ids with the values it stored on the last pass, and raises a Revit
 * ExternalEvent when one side changed. Execute then runs on Revit's API thread and reads the
 * static `excel` flag to pick a direction: select in Revit the elements named in the selected
 * Excel cells, or select in every open Excel sheet the cells that name the selected Revit
 * elements. Afterwards Execute writes the resulting address and ids back into the shared static
 * fields, so the poller does not treat its own change as a new user change. The `executing` flag
 * and the event's IsPending state pause the poller while a change is under way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using Excel = Microsoft.Office.Interop.Excel;
using SelectIdInExcel.Forms;

namespace SelectIdInExcel
{
    /// <summary>
    /// Runs as a Revit ExternalEvent handler, so Revit API calls happen inside Execute. The static
    /// fields below are shared between the polling thread and each handler instance that the
    /// toggles create.
    /// </summary>
    class ExcelUpdater : IExternalEventHandler
    {
        /// <summary>
        /// Event returned by the App toggles. The poller raises it and checks IsPending on it, and
        /// a null value after a toggle is read as the link being switched off.
        /// </summary>
        private static ExternalEvent _event;
        /// <summary>
        /// Single polling thread shared by both link directions, so starting or stopping it depends
        /// on the state of the other link.
        /// </summary>
        private static Thread _thread;
        /// <summary>
        /// Direction chosen by the poller just before Raise: true reads Excel and selects in Revit,
        /// false reads Revit and selects in Excel.
        /// </summary>
        private static bool excel;
        /// <summary>
        /// True while Execute runs, so the poller sleeps instead of comparing half-applied state.
        /// </summary>
        private static bool executing;

        /// <summary>
        /// Set at the start of each Execute; the lookup helpers below resolve ids and types through
        /// it.
        /// </summary>
        private Document doc;
        private Excel.Application excelApp;
        /// <summary>
        /// Last seen Excel selection address in A1 style. Both the poller and Execute write it.
        /// </summary>
        private static string range;
        /// <summary>
        /// Last seen Revit selection as element ids joined with commas, in the same format in both
        /// places that build it.
        /// </summary>
        private static string revitSelection;

        /// <summary>
        /// Reads the direction flag, applies the change, then records the Excel address and Revit
        /// ids that result. Because an exception skips that recording step, the poller's own next
        /// pass is what stores the new state.
        /// </summary>
        public void Execute(UIApplication a)
        {
            LogCrap.LogFront.Log.Information("\n  (Excel-Updater.Exec)");
            LogCrap.LogFront.Log.Information("Execute: Started!");
            SetExecuting(true);
            doc = a.ActiveUIDocument.Document;
            try
            {
                ExcelAppHandler eHandle = new ExcelAppHandler();
                excelApp = eHandle.TopMostInstance;
                // True means the poller saw an Excel selection change, so Excel is the source.
                if (GetExcelBool())
                {
                    LookInExcelSelectInRevit(a);
                }
                else
                {
                    selectIndExcel(a); //This is where we update Excel-Selection from a Revit selection
                }
                // Read back after the update so the stored address already includes any cells that
                // were just selected in Excel.
                var excelSel = excelApp.Selection as Microsoft.Office.Interop.Excel.Range;
                // Uses the same A1-style AddressLocal call as the poller, because the two strings
                // are compared verbatim and any format difference would raise the event again on
                // every pass.
                string range = excelSel.get_AddressLocal(
                            Type.Missing,
                            Type.Missing,
                            Excel.XlReferenceStyle.xlA1,
                            Type.Missing,
                            Type.Missing); //workaround for localization, must use english syntax here.
                // Built the same way as the poller's revSel, so an unchanged Revit selection
                // compares equal.
                string[] selectedIds = a.ActiveUIDocument.Selection.GetElementIds().Select(e => e.ToString()).ToArray();
                var revitSel = string.Join(",", selectedIds);
                LogCrap.LogFront.Log.Information("setRangeAndSelection range:" + range + ", revitSel:" + revitSel+"\n");
                setRangeAndSelection(range, revitSel);
                // Drops this handler's reference to the Excel instance it obtained from
                // ExcelAppHandler.
                Marshal.FinalReleaseComObject(excelApp);
            }
            catch (Exception ex)
            {
                LogCrap.LogFront.Log.Warning(string.Format("(?) {0}", ex));
                SetExecuting(false);
            }
            SetExecuting(false);
            LogCrap.LogFront.Log.Information("Execute: Done!!");
        }


        /// <summary>
        /// Goes through every Excel instance, every workbook and every worksheet. It reads each
        /// sheet's used range as values, marks each cell whose text matches a selected Revit
        /// element, and selects the union of the marked cells. The originally active sheet and
        /// workbook are activated again afterwards.
        /// </summary>
        private void selectIndExcel(UIApplication a)
        {
            var ids = a.ActiveUIDocument.Selection.GetElementIds(); // Keep the Ids in a List, when going thruh Excel-Sheets below.
            LogCrap.LogFront.Log.Information(string.Format("selectIndExcel {0}",ids));
            // With nothing selected in Revit, Excel is left untouched.
            if (ids.Count == 0) { return; } //No selection in Revit

            // Ids that no longer resolve are dropped here, so IsValidValue only sees live
            // elements.
            var elems = GetElements(ids); // Keep the elements in a List, when going thruh Excel-Sheets below. (only the selected)
            ExcelAppHandler eHandle = new ExcelAppHandler();
            foreach (Excel.Application app in eHandle)
            {
                if (app != null)
                {
                    // Remembered so this workbook can be activated again once all workbooks have
                    // been visited.
                    Excel.Workbook wbook = app.ActiveWorkbook;
                    foreach (Excel._Workbook workbook in app.Workbooks)
                    {
                        workbook.Activate();
                        // Remembered so this sheet can be activated again after its workbook's
                        // sheets have been visited.
                        dynamic sheet = workbook.ActiveSheet;
                        foreach (Excel._Worksheet worksheet in workbook.Worksheets)
                        {
                            worksheet.Activate();
                            // Selecting A1 first clears any earlier selection, so a sheet with no
                            // match ends with only A1 selected.
                            worksheet.get_Range("A1", Type.Missing).Select(); //Begin from pos Range("A1"), in all excel sheets
                            Excel.Range selection = null;                                               //Not in mulitselection mode yet, as we don't know how many Id's to look for?
                            var used = worksheet.UsedRange;
                            dynamic values;
                            // UsedRange.Value gives a single value for one cell and a 1-based
                            // two-dimensional array otherwise. Wrapping the single value in a 1x1
                            // array with lower bounds 1 lets the same loops handle both cases.
                            if (used.Cells.Count == 1) //one excel cell is selected.
                            {
                                values = Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 });
                                values[1, 1] = used.Value;
                            }
                            else
                            {
                                values = used.Value;
                            }
                            for (int rw = 1; rw <= values.GetLength(0); rw++)
                            {
                                for (int cl = 1; cl <= values.GetLength(1); cl++)
                                {
                                    // Empty cells hold null and are skipped before ToString.
                                    if (values[rw, cl] == null) { continue; }
                                    string id = values[rw, cl].ToString();
                                    if (AppSettings.GetSettings().ID)
                                    {
                                        // The cell text is compared with each selected id's string
                                        // form. This test runs only when the ID setting is on.
                                        if (ids.Any(e => e.ToString() == id)) //LOOK into Excel-Cell and search for ID:entries same as the Revit Selection-ID's
                                        {
                                            selection = AddToSelection(rw, cl, selection, worksheet, app);
                                        }
                                    }
                                    // Runs independently of the id test, so one cell can pass both
                                    // checks.
                                    if (IsValidValue(elems, id))
                                    {
                                        selection = AddToSelection(rw, cl, selection, worksheet, app);
                                    }
                                }
                            }
                            // Applied per worksheet, so each sheet keeps its own matched cells
                            // selected.
                            if (selection != null) { selection.Select(); }
                        }
                        sheet.Activate();
                    }
                    wbook.Activate();
                }
            }
        }


        /// <summary>
        /// Returns true as soon as any element matches the cell text on one of these: element name
        /// (Name setting), a listed instance parameter, the type parameter's display value
        /// (TypeName setting), the category name of the element's type (FamilyName setting), or a
        /// listed type parameter. Each parameter is matched by either AsString or AsValueString.
        /// </summary>
        private bool IsValidValue(List<Element> elems, string value)
        {
            var typeParams = AppSettings.GetSettings().Type2Parameters;
            var insParams = AppSettings.GetSettings().Instance2Parameters;
            foreach (var elem in elems)
            {
                if (AppSettings.GetSettings().Name && elem.Name == value) { return true; }
                foreach(var instParam in insParams)
                {
                    var parameter = elem.LookupParameter(instParam);
                    if (parameter != null)
                    {
                        if (parameter.AsString() == value || parameter.AsValueString() == value) { return true; }
                    }
                }
                // ELEM_TYPE_PARAM is compared through its display string; the null-conditional
                // makes a missing parameter count as no match.
                if (AppSettings.GetSettings().TypeName && elem.get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM)?.AsValueString() == value) { return true; }
                Element elemType = doc.GetElement(elem.GetTypeId());
                if (elemType != null)
                {
                    if(AppSettings.GetSettings().FamilyName && elemType != null && elemType.Category != null && elemType.Category.Name == value) { return true; }
                    foreach(var typeParam in typeParams)
                    {
                        var parameter = elemType.LookupParameter(typeParam);
                        if (parameter != null)
                        {
                            if (parameter.AsString() == value || parameter.AsValueString() == value) { return true; }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves ids against the current document and skips any that return null.
        /// </summary>
        private List<Element> GetElements(ICollection<ElementId> ids)
        {
            var es = new List<Element>();
            foreach (var id in ids)
            {
                Element e = doc.GetElement(id);
                if (e != null) { es.Add(e); }
            }
            return es;
        }
        /// <summary>
        /// The first match returns that single cell. Each later match is merged with Union, which
        /// builds a multi-area range that can be selected in one call.
        /// </summary>
        private Excel.Range AddToSelection(int i, int j, Excel.Range selection, Excel._Worksheet sheet, Excel.Application excelApp)
        {
            if (selection == null) //Turning on multiselection mode, as we find the first ID in Excel-sheet.
            {
                return sheet.Cells[i, j] as Excel.Range;
            }
            return excelApp.Union(selection, sheet.Cells[i, j]); //Add excel-cell to current selection. then return.
        }

        public string GetName()
        {
            return "Likans ExcelUpdater!!";
        }

        private static bool GetExcelBool()
        {
            return excel;
        }
        private static bool IsExecuting()
        {
            return executing;
        }
        private static void SetExecuting(bool set)
        {
            executing = set;
        }

        /// <summary>
        /// The UIApplication argument is not stored; Execute receives its own.
        /// </summary>
        public ExcelUpdater(UIApplication uiapp)
        {
        }

        /// <summary>
        /// Toggles the Excel-to-Revit link through App and keeps the returned event. The polling
        /// thread is started or stopped only when the Revit-to-Excel link is inactive. Otherwise
        /// the running thread simply goes on using the replaced _event.
        /// </summary>
        public static void ToggleSubscriptionExcelToRevit(UIApplication uiapp)
        {
            LogCrap.LogFront.Log.Information(string.Format("ExcelUpdater.ToggleSubscriptionExcelToRevit, App.RevitToExcel, was? {0}", App.RevitToExcel_linkActive));
            // Creates a fresh handler for each toggle; App decides whether an event comes back.
            _event = App.ToggleExcelToRevit(new ExcelUpdater(uiapp));
            if (!App.RevitToExcel_linkActive)
            {
                if (_event == null)
                {
                    _thread.Abort(); //Kill thread, link is inaktiv.
                    _thread = null;
                }
                else
                {
                    // The thread captures uiapp so it can read the Revit selection on every pass.
                    _thread = new Thread(new ThreadStart(() => CheckForPendingDatabaseChanges(uiapp))); //Start the link
                    _thread.Start();
                }
            }
        }
        /// <summary>
        /// Mirror of the method above for the Revit-to-Excel link; it starts or stops the thread
        /// only when the Excel-to-Revit link is inactive.
        /// </summary>
        public static void ToggleSubscriptionRevitToExcel(UIApplication uiapp)
        {
            LogCrap.LogFront.Log.Information(string.Format("ExcelUpdater.ToggleSubscriptionRevitToExcel"));
            _event = App.ToggleRevitToExcel(new ExcelUpdater(uiapp));
            if (!App.ExcelToRevit_linkActive)
            {
                if (_event == null)
                {
                    _thread.Abort(); //Kill thread, link is inaktiv.
                    _thread = null;
                }
                else
                {
                    _thread = new Thread(new ThreadStart(() => CheckForPendingDatabaseChanges(uiapp))); //Start the link
                    _thread.Start();
                }
            }
        }
        /// <summary>
        /// Lets Execute store its resulting state into the static fields the poller compares
        /// against.
        /// </summary>
        private static void setRangeAndSelection(string _range, string _revitSelection)
        {
            range = _range;
            revitSelection = _revitSelection;
        }
        /// <summary>
        /// Polling loop that drives both directions. It attaches to Excel, waits while an event is
        /// pending or executing, and compares selection and location with the previous pass. It
        /// raises the event on a qualifying change and then records the current state. When the
        /// loop ends, it calls the toggle for each link still reported active.
        /// </summary>
        private static void CheckForPendingDatabaseChanges(UIApplication uiapp)
        {
            /// Opened Excel before Starting Thread, start on first excel.
            Excel.Application excelApp;
            try
            {
                LogCrap.LogFront.Log.Information(string.Format("(CheckForPendingDatabaseChanges) attempting to get excel-application"));
                // Attaches to an already running Excel.
                excelApp = (Excel.Application)Marshal.GetActiveObject("Excel.Application");
                excelApp.Visible = true;
                excelApp.ScreenUpdating = true;
                //Unhandled exceptions, "Catastrofic Exc..." if no excel is open
            }
            catch (Exception ex) //not open?
            {
                LogCrap.LogFront.Log.Warning(string.Format("(?) {0}", ex));
                // With no running Excel, a new instance is created from its COM class id and given
                // a workbook, so that a selection exists.
                excelApp = (Excel.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                if (excelApp.Workbooks.Count == 0){excelApp.Workbooks.Add(Type.Missing);}
                excelApp.Visible = true;
                excelApp.ScreenUpdating = true;
            }
            // Empty stored workbook and sheet names make the first pass fail both change checks,
            // so that pass only records state. Example: on pass one activeWb is "" and differs
            // from the open workbook's FullName, so no event is raised.
            range = "";
            revitSelection = "";
            string activeWb = "";
            string ActiveWSheet = "";
            bool continueLoop = true;
            try
            {
                while (continueLoop)
                {
                    // Skipping comparisons while a raised event is queued or running keeps the
                    // handler's own edits from being seen as user edits; it rechecks every 50 ms.
                    if (_event.IsPending || IsExecuting())
                    {
                        Thread.Sleep(50);
                        Marshal.FinalReleaseComObject(excelApp);
                        continue;
                    }
                    //Try to connect to excel-app
                    try
                    {
                        // Attaches again on every pass, so a closed and reopened Excel is picked
                        // up.
                        excelApp = (Excel.Application)Marshal.GetActiveObject("Excel.Application");
                    }
                    catch (Exception ex)
                    {
                        LogCrap.LogFront.Log.Warning(string.Format("(?) {0}", ex));
                        Thread.Sleep(500);
                        continue;
                    }
                    if (excelApp == null) { Thread.Sleep(500); continue; }

                    // Excel cannot answer some calls while it is busy, for example while a cell is
                    // being edited; the helper treats that as a signal to retry later.
                    if (ApplicationIsInEditMode(excelApp)) { Thread.Sleep(500); continue; }

                    ///Sjekk selection i Excel..
                    Excel.Range excSel = excelApp.Selection as Excel.Range;
                    // Same joined-id format as in Execute, so the two strings can be compared
                    // directly.
                    var revSel = string.Join(",", uiapp.ActiveUIDocument.Selection.GetElementIds().Select(e => e.ToString()).ToArray());
                    // Selection is not a Range when nothing cell-based is selected; a workbook is
                    // added if none are open.
                    if (excSel == null)
                    {
                        if (excelApp.Workbooks.Count == 0)
                        {
                            excelApp.Workbooks.Add(Type.Missing).Activate();
                        }
                        excelApp.Visible = true;

                        Thread.Sleep(500);
                        continue; //Nothing selected in Excel
                    }


                    // Excel to Revit takes priority. It needs the Excel window in focus, a changed
                    // address, the same workbook and sheet as on the last pass, and the link
                    // switched on. Example: last address "$A$1", now "$A$2:$A$4" on the same
                    // sheet, so excel is set true and the event is raised.
                    if (GetActiveWindowClass.IsExcelInFocus() && range !=
                        excSel.get_AddressLocal(Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing) && activeWb == excelApp.ActiveWorkbook.FullName && ActiveWSheet == excelApp.ActiveWorkbook.ActiveSheet.Name
                        && App.ExcelToRevit_linkActive)
                    {
                        excel = true;
                        _event.Raise();
                    }
                    else if (revSel != revitSelection
                        && activeWb == excelApp.ActiveWorkbook.FullName && ActiveWSheet == excelApp.ActiveWorkbook.ActiveSheet.Name
                        && App.RevitToExcel_linkActive)
                    {
                        excel = false;
                        _event.Raise();
                    }
        
                    // The state is recorded on every pass whether or not an event was raised, so
                    // one change triggers at most one raise.
                    revitSelection = revSel; range = excSel.get_AddressLocal(Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
                    activeWb = excelApp.ActiveWorkbook.FullName;
                    // If the active sheet name cannot be read, the user is told and the loop ends,
                    // which leads to the link toggles below.
                    try
                    {
                        ActiveWSheet = excelApp.ActiveWorkbook.ActiveSheet.Name;
                    }
                    catch (Exception)
                    {
                        FrmMessageDialog dialog = new FrmMessageDialog("Excel is busy, and can't communicate with Revit.", null);
                        dialog.ShowDialog();
                        continueLoop = false;
                        ActiveWSheet = "";
                    }
                    Thread.Sleep(500);
                    Marshal.FinalReleaseComObject(excelApp);
                }
            }
            catch (Exception ex)
            {
                LogCrap.LogFront.Log.Warning(string.Format("(?) {0}", ex));
                continueLoop = false;
            }
            // After the loop, each link still active is toggled through the same method that turns
            // it on.
            if (App.ExcelToRevit_linkActive) { ToggleSubscriptionExcelToRevit(uiapp); }
            if (App.RevitToExcel_linkActive) {ToggleSubscriptionRevitToExcel(uiapp); }
        }


        /// <summary>
        /// Collects element ids from the selected Excel cells, as numeric ids when the ID setting
        /// is on plus elements matched by configured names and parameters. It then replaces the
        /// Revit selection with that set.
        /// </summary>
        public void LookInExcelSelectInRevit(UIApplication app)
        {
            /// LOOK_In_Excel_SELECT_In_REVIT
            Excel.Range Selection = excelApp.Selection as Excel.Range;
            if (Selection == null) { LogCrap.LogFront.Log.Information("makeSelections - null excel selection, nothing to do."); return; }
            // More than 20 cells only produces a notice; the helpers read at most 20 cells per
            // area. The dialog's showagain answer is saved back to settings.
            if (Selection.Count > 20) { LogCrap.LogFront.Log.Information("makeSelections - selection > 20 elements."); 
                if (AppSettings.GetSettings().ShowErrorBox)
                {
                    ErrorBoxExcelUpdater Box = new ErrorBoxExcelUpdater();
                    Box.ShowDialog();
                    AppSettings.GetSettings().ShowErrorBox = Box.showagain;
                    AppSettings.EnsureSettingsExists().UpdateSetting();
                }
            }
            List<ElementId> SelectionSet = new List<ElementId>();
            IEnumerable<ElementId> idsFromExcel = null;
            if (AppSettings.GetSettings().ID)
            {
                idsFromExcel = getIdsFromExcel(Selection);
                SelectionSet.AddRange(idsFromExcel);
            }

            IEnumerable<ElementId> idsFromParams = getIdsFromParamSett(Selection);
            SelectionSet.AddRange(idsFromParams);
            // Replaces rather than extends the Revit selection, so an empty list clears it.
            app.ActiveUIDocument.Selection.SetElementIds(SelectionSet);

            LogCrap.LogFront.Log.Information(string.Format("makeSelections, idsFromExcel:{0}, idsFromParams:{1}", idsFromExcel, idsFromParams));
        }

        /// <summary>
        /// Reads Selection as a probe and reports edit mode only when that read throws a
        /// COMException.
        /// </summary>
        private static bool ApplicationIsInEditMode(Excel.Application application)
        {
            try
            {
                var a = application.Selection;
            }
            catch (COMException ex)
            {
                LogCrap.LogFront.Log.Warning(string.Format("(?) {0}", ex));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads up to 20 cells per area, so a selection of two 15-cell areas yields all 30 values.
        /// Convert.ToInt32 turns null into 0, which is skipped. Non-numeric text throws and is
        /// logged. Only ids that resolve to an element are kept.
        /// </summary>
        private IEnumerable<ElementId> getIdsFromExcel(Excel.Range Selection)
        {
            List<ElementId> ElementIdCollectionFromExcel = new List<ElementId>();

            foreach (Excel.Range area in Selection.Areas)
            {
                for (int i = 1; i <= area.Count; i++)
                {
                    if (i > 20) { break; }
                    object value = area[i].Value;
                    try
                    {
                        var valueInt = Convert.ToInt32(value);
                        if (valueInt == 0) { continue; } //0-id crash..
                        if (doc.GetElement(new ElementId(valueInt)) != null)
                        {
                            ElementIdCollectionFromExcel.Add(new ElementId(valueInt));
                        }
                    }
                    catch (Exception ex) //Not a number!
                    {
                        LogCrap.LogFront.Log.Warning(string.Format("(?) {0}", ex));
                    }
                }
            }
            return ElementIdCollectionFromExcel;
        }
        /// <summary>
        /// For each non-null cell among the first 20 of each area, it gathers matching instances
        /// and matching instances by type. Each cell triggers full document scans in both helpers.
        /// </summary>
        private IEnumerable<ElementId> getIdsFromParamSett(Excel.Range Selection)
        {
            List<ElementId> ElementIdCollectionFromParams = new List<ElementId>();


            foreach (Excel.Range area in Selection.Areas)
            {
                for (int i = 1; i <= area.Count; i++)
                {
                    if (i > 20) { break; }
                    object value = area[i].Value;
                    {
                        if (value != null)
                        {
                            ElementIdCollectionFromParams.AddRange(GetInstanceElements(value.ToString()));
                            ElementIdCollectionFromParams.AddRange(GetTypeElements(value.ToString()));
                        }
                    }
                }
            }
            return ElementIdCollectionFromParams;
        }
        /// <summary>
        /// Scans every non-type, view-independent element in the document. The configured instance
        /// parameters are filtered to entries whose regex value matches the cell text,
        /// case-insensitive. Each element's Name (Name setting) and the kept parameters are then
        /// compared with the text. Example: entry key "Mark" with pattern "^M\d+$" and text "M12"
        /// adds elements whose Mark is "M12".
        /// </summary>
        private IEnumerable<ElementId> GetInstanceElements(string value)
        {
            var instEleIds = new List<ElementId>();

            IList<Element> instEles = new FilteredElementCollector(doc).WhereElementIsNotElementType().WhereElementIsViewIndependent().ToElements();

            var instParams = AppSettings.GetSettings().InstanceParameters.Where(e => Regex.IsMatch(value, e.Value, RegexOptions.IgnoreCase)).ToList();
            foreach (Element instEle in instEles)
            {
                if (AppSettings.GetSettings().Name && instEle.Name == value) { instEleIds.Add(instEle.Id); }
                foreach (var parameter in instParams)
                {
                    var instParam = instEle.LookupParameter(parameter.Key);
                    if (instParam != null)
                    {
                        // An element can be added once per matching parameter, so the list may
                        // contain repeats.
                        if (instParam.AsString() == value || instParam.AsValueString() == value) { instEleIds.Add(instEle.Id); }
                    }
                }
            }
            LogCrap.LogFront.Log.Information(string.Format(" GetInstanceElements #{0}, {1}", instEleIds.Count, instEleIds));
            return instEleIds;
        }
        /// <summary>
        /// Finds type elements that match the cell text by type name, category name or
        /// regex-filtered type parameters, and returns the ids of every instance whose type id
        /// equals that type's id.
        /// </summary>
        private IEnumerable<ElementId> GetTypeElements(string value)
        {
            var typeEleIds = new List<ElementId>();

            IList<Element> typEles = new FilteredElementCollector(doc).OfClass(typeof(ElementType)).ToElements();
            IList<Element> instEles = new FilteredElementCollector(doc).WhereElementIsNotElementType().WhereElementIsViewIndependent().ToElements();

            // As with the instance parameters, a type parameter is checked only when its regex
            // value matches the cell text.
            var typeParams = AppSettings.GetSettings().TypeParameters.Where(e => Regex.IsMatch(value, e.Value, RegexOptions.IgnoreCase)).ToList();
            foreach (var typeElem in typEles)
            {
                // ALL_MODEL_TYPE_NAME is compared through AsString; a missing parameter gives null
                // and no match.
                if (AppSettings.GetSettings().TypeName && typeElem.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME)?.AsString() == value)
                {
                    var e = instEles.Where(e1 => e1.GetTypeId().Equals(typeElem.Id));
                    typeEleIds.AddRange(e.Select(e1 => e1.Id));
                }
                if (AppSettings.GetSettings().FamilyName)
                {
                    var elementType = typeElem as ElementType;
                    if (elementType != null)
                    {
                        if (elementType.Category != null && elementType.Category.Name == value)
                        {
                            var e = instEles.Where(e1 => e1.GetTypeId().Equals(typeElem.Id));
                            typeEleIds.AddRange(e.Select(e1 => e1.Id));
                        }
                    }
                    else
                    {
                        LogCrap.LogFront.Log.Information("Type er null....");
                    }
                }
                foreach (var parameter in typeParams)
                {
                    var typeParam = typeElem.LookupParameter(parameter.Key);
                    if (typeParam != null)
                    {
                        if (typeParam.AsString() == value || typeParam.AsValueString() == value)
                        {
                            // Instances are mapped from the matched type, so the Revit selection
                            // receives placed elements rather than type elements.
                            var e = instEles.Where(e1 => e1.GetTypeId().Equals(typeElem.Id));
                            typeEleIds.AddRange(e.Select(e1 => e1.Id));
                        }
                    }
                }
            }
            LogCrap.LogFront.Log.Information(string.Format(" GetTypeElements #{0}, {1}", typeEleIds.Count, typeEleIds));
            return typeEleIds;
        }
    }
}
