/*
 * Builds a ribbon panel in which each button names a command class by its type name. Two
 * session-wide flags track the Excel selection links. Each toggle method flips one flag and
 * returns the shared external event, or null once both links are off.
 */
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SelectIdInExcel
{
    /// <summary>
    /// The class Revit calls (named in AddinFile\BelvezoQTO.addin). OnStartup keeps the add-in's
    /// path and registers one push button per command; the toggles share one ExternalEvent between
    /// the two live links.
    /// </summary>
    public class App : IExternalApplication
    {
        /// <summary>
        /// Set in OnStartup before any button is added; AddButton passes it as the DLL that Revit
        /// loads each command class from.
        /// </summary>
        public static string _path;

        /// <summary>
        /// These static flags keep their values for the whole Revit session and are changed only by
        /// the toggle methods.
        /// </summary>
        public static bool ExcelToRevit_linkActive = false;
        public static bool RevitToExcel_linkActive = false;

        /// <summary>
        /// Built from the handler passed to the first toggle that turns a link on; handlers passed
        /// while it exists are not used.
        /// </summary>
        private static ExternalEvent _linkEvent;

        public Result OnStartup(UIControlledApplication application)
        {
            _path = Assembly.GetExecutingAssembly().Location;
            LogCrap.LogFront.Log.Information("App.OnStartup, path:" + _path);

            RibbonPanel panel = application.CreateRibbonPanel("BelvezoQTO");
            AddButton(panel, nameof(CmdBruttoArea), "Refresh", "Calculates BelvezoArea of walls, doors and windows.");
            AddButton(panel, nameof(CmdExportRooms), "Export Rooms", "Exports rooms with their walls, doors and windows to Excel.");
            AddButton(panel, nameof(CmdExportToExcel), "Export to Excel", "Exports the selected elements by an export profile.");
            AddButton(panel, nameof(CmdInstanceSettings), "Settings", "Edits the export profiles.");
            AddButton(panel, nameof(CmdSubscribeExcelToRevit), "Excel to Revit", "Toggles selecting in Revit what is selected in Excel.");
            AddButton(panel, nameof(CmdSubscribeRevitToExcel), "Revit to Excel", "Toggles selecting in Excel what is selected in Revit.");
            AddButton(panel, nameof(CmdHelp), "Help", "Opens the product site.");
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        private static void AddButton(RibbonPanel panel, string command, string text, string toolTip)
        {
            // The full class name is the namespace plus the nameof string, so each command class
            // must sit directly in SelectIdInExcel. The same string is the button's internal name
            // and must be unique within the panel.
            var data = new PushButtonData(command, text, _path, "SelectIdInExcel." + command) { ToolTip = toolTip };
            panel.AddItem(data);
        }

        /// <summary>
        /// Example: turning ExcelToRevit on creates the event, then turning RevitToExcel on returns
        /// that same event; turning both off disposes it and returns null.
        /// </summary>
        internal static ExternalEvent ToggleExcelToRevit(ExcelUpdater handler)
        {
            ExcelToRevit_linkActive = !ExcelToRevit_linkActive;
            return LinkEvent(handler);
        }

        internal static ExternalEvent ToggleRevitToExcel(ExcelUpdater handler)
        {
            RevitToExcel_linkActive = !RevitToExcel_linkActive;
            return LinkEvent(handler);
        }

        /// <summary>
        /// The event exists while either link is on; null once both are off.
        /// </summary>
        private static ExternalEvent LinkEvent(IExternalEventHandler handler)
        {
            LogCrap.LogFront.Log.Information($"links: ExcelToRevit {ExcelToRevit_linkActive}, RevitToExcel {RevitToExcel_linkActive}");
            if (ExcelToRevit_linkActive || RevitToExcel_linkActive)
            {
                if (_linkEvent == null) _linkEvent = ExternalEvent.Create(handler);
            }
            else if (_linkEvent != null)
            {
                _linkEvent.Dispose();
                _linkEvent = null;
            }
            return _linkEvent;
        }
    }
}
