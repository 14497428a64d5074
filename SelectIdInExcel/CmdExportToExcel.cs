/*
 * Exports chosen parameter values of the selected elements to an Excel worksheet, following an
 * export profile picked in a dialog. Execute checks the selection and the profile. It then builds
 * a 9×2 header array from project information, plus a data array whose first row holds column
 * titles and each later row holds one element's values. Each value is read from the instance or
 * from its type and converted by GetParameterValue. WriteToExcel attaches to a running Excel or
 * starts one, and opens a workbook from the profile template. It writes the header to A1:B9 and
 * the data from row 11, each in a single range assignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using SelectIdInExcel;

namespace SelectIdInExcel
{
    [Transaction(TransactionMode.Manual)]
    class CmdExportToExcel : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            LogCrap.LogFront.Log.Information("INF begin CmdExportToExcel");
            LogCrap.LogFront.Log.Error("ERR begin CmdExportToExcel", null);
            UIApplication uiapp = commandData.Application;
            Document doc = uiapp.ActiveUIDocument.Document;
            List<ElementId> selectedElementsId = uiapp.ActiveUIDocument.Selection.GetElementIds().ToList();

            // An empty selection fails before the profile dialog is shown.
            if (selectedElementsId.Count == 0)
            {
                TaskDialog.Show("Error", "Please select elememts!");
                return Result.Failed;
            }

            FormsDiv.SelectExportProfile selectExportProfile = new FormsDiv.SelectExportProfile();
            selectExportProfile.ShowDialog();

            // An index of -1 returns Failed without exporting. Any other value indexes the profile
            // list from AppSettings directly.
            if (selectExportProfile.selectedIndex == -1)
            {
                return Result.Failed;
            }


            AppSettingsModels.ExportProfile selectedExportProfile = AppSettings.GetSettings().ExportToExcelProfiles[selectExportProfile.selectedIndex];


            List<AppSettingsModels.Parameter> parameters = selectedExportProfile.Parameters;
            if (parameters.Count == 0)
            {
                TaskDialog.Show("Error", "No parameters choosen!\r\nGo to settings.");
                return Result.Failed;
            }

            // One extra row is kept for column titles. Rows are filled only for ids that
            // GetElement resolves, so with 3 selected ids and one unresolved, row 3 stays null.
            object[,] data = new object[selectedElementsId.Count + 1, parameters.Count];
            // Nine rows by two columns, matching A1:B9 in WriteToExcel. Row 0 pairs a run of
            // spaces with the profile name, and row 1 stays empty.
            object[,] headerData = new object[9, 2];
            headerData[0, 0] = "                                                                ";
            headerData[0, 1] = selectedExportProfile.Name;


            headerData[2, 0] = "Organization Name";
            headerData[3, 0] = "Organization Description";
            headerData[4, 0] = "Building Name";
            headerData[5, 0] = "Author";
            headerData[6, 0] = "Project Address";
            headerData[7, 0] = "Project Name";
            headerData[8, 0] = "Project Number";

            // Each named parameter must exist on ProjectInformation, because the LookupParameter
            // result is used without a null check.
            headerData[2, 1] = doc.ProjectInformation.LookupParameter("Organization Name").AsString();
            headerData[3, 1] = doc.ProjectInformation.LookupParameter("Organization Description").AsString();
            headerData[4, 1] = doc.ProjectInformation.LookupParameter("Building Name").AsString();
            headerData[5, 1] = doc.ProjectInformation.LookupParameter("Author").AsString();
            headerData[6, 1] = doc.ProjectInformation.LookupParameter("Project Address").AsString();
            headerData[7, 1] = doc.ProjectInformation.LookupParameter("Project Name").AsString();
            headerData[8, 1] = doc.ProjectInformation.LookupParameter("Project Number").AsString();

            for (int i = 0; i < parameters.Count; i++)
            {
                // Column titles take the form "Mark / Instance" or "Mark / Type".
                data[0, i] = parameters[i].ParameterName + " / " + (parameters[i].Instance ? "Instance" : "Type");

            }
            int j = 1;
            foreach (var elId in selectedElementsId)
            {
                Autodesk.Revit.DB.Element e = doc.GetElement(elId);
                if (e != null)
                {
                    ElementType elementType = null;
                    // When a type itself is selected, e is cleared: instance columns then read
                    // "Instance not found" and type columns read from the type.
                    if (e is ElementType)
                    {
                        elementType = (ElementType)e;
                        e = null;
                    }
                    else
                    {
                        // The as cast gives null when the type id does not resolve to an
                        // ElementType, which leads to "Type not found" in type columns.
                        elementType = doc.GetElement(e.GetTypeId()) as ElementType;

                    }
                    for (int i = 0; i < parameters.Count; i++)
                    {
                        Element usedElement = null;
                        if (parameters[i].Instance)
                        {
                            if (e == null)
                            {
                                data[j, i] = "Instance not found";
                                continue;
                            }
                            else
                            {
                                usedElement = e;
                            }
                        }
                        else
                        {
                            if (elementType == null)
                            {
                                data[j, i] = "Type not found";
                                continue;
                            }
                            else
                            {
                                usedElement = elementType;
                            }
                        }

                        // With BIP set, ParameterName must be a BuiltInParameter member name,
                        // because Enum.Parse throws on any other text.
                        if (parameters[i].BIP)
                        {
                            string pName = parameters[i].ParameterName;

                            Parameter para = usedElement.get_Parameter((BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), pName));
                            if (para == null)
                            {
                                data[j, i] = "Parameter [" + pName + "]not found!";
                                continue;
                            }
                            else
                            {
                                data[j, i] = GetParameterValue(para);
                            }
                        }
                        else
                        {
                            string pName = parameters[i].ParameterName;

                            // Otherwise the parameter is looked up by its display name on the
                            // chosen element.
                            Parameter para = usedElement.LookupParameter(pName);
                            if (para == null)
                            {
                                data[j, i] = "Parameter [" + pName + "]not found!";
                                continue;
                            }
                            else
                            {
                                data[j, i] = GetParameterValue(para);
                            }
                        }
                    }
                    // j advances only for resolved elements, so rows stay contiguous.
                    j++;
                }
            }
            WriteToExcel(data, headerData, selectedExportProfile);
            return Result.Succeeded;
        }

        /// <summary>
        /// Converts a parameter to a cell value according to its storage type. Doubles become
        /// metric: area in m², volume in m³, anything else in the parameter's own display unit; for
        /// example, an internal 10.7639 sq ft becomes about 1.0 m². ElementId values give their
        /// display string, Yes/No integers give "True" or "False", other integers stay numeric, and
        /// strings pass through unchanged.
        /// </summary>
        private object GetParameterValue(Parameter para)
        {
            DisplayUnitType dut;
            switch (para.StorageType)
            {
                case StorageType.Double:
                    dut = DisplayUnitType.DUT_UNDEFINED;
                    switch (para.Definition.UnitType)
                    {
                        case UnitType.UT_Area:
                            dut = DisplayUnitType.DUT_SQUARE_METERS;
                            break;
                        case UnitType.UT_Volume:
                            dut = DisplayUnitType.DUT_CUBIC_METERS;
                            break;
                        default:
                            dut = para.DisplayUnitType;
                            break;
                    }
                    double val = para.AsDouble();

                    double ret = 0;
                    // If the display unit comes back undefined, the internal value is returned
                    // without conversion.
                    if (dut != DisplayUnitType.DUT_UNDEFINED)
                    {
                        ret = UnitUtils.ConvertFromInternalUnits(val, dut);
                    }
                    else
                    {
                        ret = val;
                    }
                    LogCrap.LogFront.Log.Information(String.Format("[{0}] double, TDU:{1}, PUT:{2}, IEU:{3}, TR:[{4}]", para.Definition.Name, dut, para.Definition.UnitType, val, ret));
                    return ret;
                case StorageType.ElementId:
                    return para.AsValueString();
                case StorageType.Integer:
                    LogCrap.LogFront.Log.Information(String.Format("[{0}] int, AI:{1}", para.Definition.Name, para.AsInteger()));
                    if (ParameterType.YesNo == para.Definition.ParameterType)
                    {
                        if (para.AsInteger() == 0)
                        {
                            return "False";
                        }
                        else
                        {
                            return "True";
                        }
                    }
                    else
                    {
                        return para.AsInteger();
                    }
                case StorageType.String:
                    LogCrap.LogFront.Log.Information("[" + para.Definition.Name + "] string, AS:" + para.AsString());
                    return para.AsString();
                default:
                    return "Unexposed parameter.";
            }

        }

        /// <summary>
        /// Writes the header and data arrays to Excel and shows the workbook. Any failure is logged
        /// and the exception text is shown, followed by a busy-Excel message.
        /// </summary>
        private void WriteToExcel(object[,] data, object[,] headerData, AppSettingsModels.ExportProfile profile)
        {
            try
            {
                Microsoft.Office.Interop.Excel.Application excelApp;

                /// check to see if an instance of excel is open
                /// if not create it.

                try
                {
                    // Reuses a running Excel instance; if none can be obtained, a new one is
                    // started in the catch block.
                    excelApp = (Microsoft.Office.Interop.Excel.Application)Marshal.GetActiveObject("Excel.Application");
                }
                catch (Exception e)
                {
                    LogCrap.LogFront.Log.Warning(String.Format("(?) {0}", e));
                    excelApp = new Excel.Application();
                }

                Excel._Workbook workBook;

                try
                {
                    // The profile's template path seeds the workbook; if Add fails with it, a
                    // blank workbook is used instead.
                    workBook = excelApp.Workbooks.Add(profile.TemplatePath);
                }
                catch (Exception e)
                {
                    LogCrap.LogFront.Log.Warning(String.Format("(?) {0}", e));
                    workBook = excelApp.Workbooks.Add();
                }

                Excel._Worksheet workSheet;
                if (workBook.Sheets.Count == 0)
                {
                    workSheet = workBook.Sheets.Add();
                }
                else
                {
                    workSheet = workBook.ActiveSheet;
                }


                // Screen updating is paused during the bulk write and turned back on before Excel
                // is made visible.
                excelApp.ScreenUpdating = false;

                Excel.Range headerStartRange = (Excel.Range)workSheet.Cells[1, 1];

                Excel.Range headerEndRange = (Excel.Range)workSheet.Cells[9, 2];
                Excel.Range dataStartRange = (Excel.Range)workSheet.Cells[11, 1];
                // The end row is the row count plus 10, so data that starts at row 11 fits
                // exactly. For example, 4 rows and 3 columns give A11:C14, with row 10 left empty.
                Excel.Range dataEndRange = (Excel.Range)workSheet.Cells[data.GetLength(0) + 10, data.GetLength(1)];

                Excel.Range headerRange = workSheet.Range[headerStartRange, headerEndRange];
                Excel.Range dataRange = workSheet.Range[dataStartRange, dataEndRange];

                // Each whole 2D array is assigned in one Value2 call instead of cell by cell.
                headerRange.Value2 = headerData;
                dataRange.Value2 = data;

                headerRange.Columns.AutoFit();
                dataRange.Columns.AutoFit();


                excelApp.ScreenUpdating = true;
                excelApp.Visible = true;

               // Dumps the same data table through BruttoArea after Excel is shown.
               ExcelTest2.BruttoArea.dump2dTable(data);

            }
            catch (Exception e)
            {
                LogCrap.LogFront.Log.Warning(String.Format("(?) {0}", e));
                TaskDialog.Show("Excel Fejl", e.ToString());
                Forms.FrmMessageDialog dialog = new Forms.FrmMessageDialog("Excel is busy, and can't communicate with Revit.", null);
                dialog.ShowDialog();
            }

        }
    }
}
