/*
 * Each run flips the Excel-to-Revit subscription through ExcelUpdater, passing the current
 * application, and reports success.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SelectIdInExcel
{
    [Transaction(TransactionMode.Manual)]
    class CmdSubscribeExcelToRevit : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            ExcelUpdater.ToggleSubscriptionExcelToRevit(commandData.Application);
            return Result.Succeeded;
        }
    }
}
