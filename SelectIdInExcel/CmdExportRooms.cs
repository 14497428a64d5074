/*
 * Starts the room export in ExcelTest2.BruttoArea and passes a logo path. The path is built from
 * the folder of App._path plus a Resources subfolder.
 */
using System;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace SelectIdInExcel
{
    [Transaction(TransactionMode.Manual)]
    class CmdExportRooms : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;

            String rootDir = System.IO.Path.GetDirectoryName(App._path);
            
            ExcelTest2.BruttoArea ba = new ExcelTest2.BruttoArea();

            ba.ExportRooms(uiapp, rootDir+ "\\Resources\\BelvezoSystemLogo_hvid.png");

            return Result.Succeeded;
        }
    }
}
