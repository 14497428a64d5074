/*
 * Opens the InstanceQTOSettings window for the current Revit application with Show, which does not
 * block. Execute therefore returns Succeeded while the window stays open.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SelectIdInExcel.Settings;

namespace SelectIdInExcel
{
    [Transaction(TransactionMode.Manual)]
    class CmdInstanceSettings : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            LogCrap.LogFront.Log.Information("InstanceQTOSettings gui, opening.");
            InstanceQTOSettings window = new InstanceQTOSettings(commandData.Application);
            window.Show();
            return Result.Succeeded;

        }
    }
}
