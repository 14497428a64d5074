/*
 * Checks the add-in's entry class against the host API. Starting it must build one ribbon panel
 * whose push buttons all point back into the add-in assembly at command classes, and the manifest
 * beside the assembly must name that class. A second test traces the two live-link toggles, which
 * share one event object while either link is on and drop it once both are off.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SelectIdInExcel;
using Xunit;

namespace QtoTests
{
    public class AddinTests
    {
        [Fact]
        public void OnStartup_RegistersOneButtonPerCommand_AndTheManifestNamesApp()
        {
            // A bare controlled application starts with no panels, so OnStartup is the only thing
            // that adds one, and Single below also checks that exactly one panel is made.
            var application = new UIControlledApplication();

            Assert.Equal(Result.Succeeded, new App().OnStartup(application));

            var addin = typeof(App).Assembly;
            var buttons = application.GetRibbonPanels().Single().GetItems().Cast<PushButton>().ToList();
            Assert.Equal(7, buttons.Count);
            // Of the seven buttons, the one labelled Refresh is wired to the brutto area command.
            Assert.Contains(buttons, b => b.ClassName == "SelectIdInExcel.CmdBruttoArea" && b.ItemText == "Refresh");
            foreach (var button in buttons)
            {
                Assert.Equal(addin.Location, button.AssemblyName);
                // A button is usable only if its ClassName resolves in that assembly to an
                // IExternalCommand type; the second argument names the class that failed.
                Assert.True(typeof(IExternalCommand).IsAssignableFrom(addin.GetType(button.ClassName)), button.ClassName);
            }

            // The manifest is read from the AddinFile folder next to the built assembly; its AddIn
            // element must load the plugin DLL as an Application and name App by full name.
            var manifest = XDocument.Load(Path.Combine(Path.GetDirectoryName(addin.Location), "AddinFile", "BelvezoQTO.addin")).Root.Element("AddIn");
            Assert.Equal("Application", manifest.Attribute("Type").Value);
            Assert.Equal("QtoRevitPlugin.dll", manifest.Element("Assembly").Value);
            Assert.Equal(typeof(App).FullName, manifest.Element("FullClassName").Value);
        }

        [Fact]
        public void LiveLinkToggles_ShareOneEventWhileEitherLinkIsOn()
        {
            var uiapp = new UIApplication(new Document("links"));

            // Trace: turning Excel-to-Revit on creates the event, turning Revit-to-Excel on reuses
            // it, turning Excel-to-Revit off keeps it while Revit-to-Excel is on, and turning that
            // off too returns null.
            var first = App.ToggleExcelToRevit(new ExcelUpdater(uiapp));
            Assert.NotNull(first);
            Assert.True(App.ExcelToRevit_linkActive);
            Assert.False(App.RevitToExcel_linkActive);

            Assert.Same(first, App.ToggleRevitToExcel(new ExcelUpdater(uiapp)));
            Assert.True(App.RevitToExcel_linkActive);

            Assert.Same(first, App.ToggleExcelToRevit(new ExcelUpdater(uiapp)));
            Assert.False(App.ExcelToRevit_linkActive);

            Assert.Null(App.ToggleRevitToExcel(new ExcelUpdater(uiapp)));
            Assert.False(App.RevitToExcel_linkActive);

            // Once both links are off, a new toggle builds a fresh event instead of reusing the
            // old one, and the static flags end with both links off.
            var again = App.ToggleExcelToRevit(new ExcelUpdater(uiapp));
            Assert.NotNull(again);
            Assert.NotSame(first, again);
            Assert.Null(App.ToggleExcelToRevit(new ExcelUpdater(uiapp)));
        }
    }
}
