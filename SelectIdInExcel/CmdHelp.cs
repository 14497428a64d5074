/*
 * Logs a line and opens the product website through Process.Start, which hands the URL to the
 * system's default handler. Always returns Succeeded.
 */
using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SelectIdInExcel
{
    [Transaction(TransactionMode.Manual)]
    class CmdHelp : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            LogCrap.LogFront.Log.Information("CmdHelp.Execute - actually works.\n");
            Process.Start("http://productsite.example");
            return Result.Succeeded;

        }
    }
}
