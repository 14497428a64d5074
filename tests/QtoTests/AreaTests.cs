/*
 * Tests window area and the brutto wall area command over small built models. CalcArea is checked
 * on a box turned out of the axis planes, on one placed through a geometry instance, and on
 * elements that have no face. The command tests build a wall with a hosted window, openings and a
 * door, run the command with task dialogs captured, and read the BelvezoArea parameter it writes;
 * running it twice must bind the shared parameter only once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CalculateArea;
using SelectIdInExcel;
using Xunit;

namespace QtoTests
{
    public class AreaTests
    {
        /// <summary>A w x h window box 0.5 ft thick in the wall plane XZ, with its lower left corner at x, z.</summary>
        private static GeometryElement Pane(double x, double z, double w, double h) =>
            new GeometryElement(Solid.CreateBox(new XYZ(x, -0.25, z), new XYZ(x + w, 0.25, z + h)));

        [Fact]
        public void CalcArea_OutlineInANonAxisPlane_IsItsAreaInSquareFeet()
        {
            // Rotating 30 degrees about Z takes the 4 x 3 face out of the XZ plane, and the area
            // must still come out as 12 within 0.05.
            var turned = Pane(0, 0, 4, 3).GetTransformed(Transform.CreateRotation(XYZ.BasisZ, Math.PI / 6));
            Assert.Equal(12.0, WindowArea.CalcArea(turned, null), 0.05);

            // The pane is centred on the origin (x -2..2, z -1.5..1.5) before the instance
            // transform rotates it about an oblique axis and shifts it by (40, 60, 12); neither
            // step changes the 12 sq ft.
            var placement = Transform.CreateTranslation(new XYZ(40, 60, 12)).Multiply(Transform.CreateRotation(new XYZ(1, 2, 3), 0.7));
            var instance = new GeometryElement(new GeometryInstance(Pane(-2, -1.5, 4, 3), placement));
            Assert.Equal(12.0, WindowArea.CalcArea(instance, null), 0.05);
        }

        [Fact]
        public void CalcArea_ElementWithoutPointsOrArea_IsZero()
        {
            // An empty element, a lone line and an instance wrapping an empty element each give 0
            // rather than throwing.
            Assert.Equal(0.0, WindowArea.CalcArea(new GeometryElement(), null));
            Assert.Equal(0.0, WindowArea.CalcArea(new GeometryElement(Line.CreateBound(XYZ.Zero, new XYZ(5, 1, 2))), null));
            Assert.Equal(0.0, WindowArea.CalcArea(new GeometryElement(new GeometryInstance(new GeometryElement(), Transform.Identity)), null));
        }

        /// <summary>A 10 x 10 ft basic wall (100 sq ft) with a 4 x 3 window and a 2 x 2 opening; a door without points.</summary>
        private static (Document doc, Wall wall, FamilyInstance window, FamilyInstance door) Model()
        {
            var doc = new Document("Brutto");
            var wall = doc.Add(new Wall(new WallType("Generic 200", 0.5), new Level("Level 1", 0), XYZ.Zero, new XYZ(10, 0, 0), 10));
            var window = doc.Add(new FamilyInstance(new FamilySymbol("Fixed", "4x3", BuiltInCategory.OST_Windows), wall) { Geometry = Pane(1, 3, 4, 3) });
            doc.Add(new Opening(wall) { Geometry = Pane(7, 1, 2, 2) });
            doc.Add(new Opening(wall.Level) { Geometry = Pane(0, 0, 1, 1) }); // a host without a Family parameter
            var door = doc.Add(new FamilyInstance(new FamilySymbol("Single-Flush", "Blank", BuiltInCategory.OST_Doors), wall) { Geometry = new GeometryElement() });
            return (doc, wall, window, door);
        }

        private static List<string> Run(Document doc)
        {
            var shown = new List<string>();
            // Every dialog text shown during the run is collected, and the hook is cleared in
            // finally so later tests see the normal TaskDialog.
            TaskDialog.Shown = (title, text) => shown.Add(text);
            try
            {
                string msg = "";
                Assert.Equal(Result.Succeeded, new CmdBruttoArea().Execute(new ExternalCommandData(new UIApplication(doc)), ref msg, new ElementSet()));
            }
            finally { TaskDialog.Shown = null; }
            return shown;
        }

        [Fact]
        public void CmdBruttoArea_AddsWindowAndOpeningToTheWall_NamesTheDoorWithoutPoints()
        {
            var (doc, wall, window, door) = Model();

            var shown = Run(doc);

            // The 10 x 10 wall gives 100, plus the 4 x 3 window (12) and the 2 x 2 opening (4) it
            // hosts, so 116; the opening hosted by the level adds nothing.
            Assert.Equal(100.0 + 12.0 + 4.0, wall.LookupParameter("BelvezoArea").AsDouble(), 0.05);
            Assert.Equal(12.0, window.LookupParameter("BelvezoArea").AsDouble(), 0.05);
            // The door has empty geometry, so it is reported in the single dialog as id: family:
            // type.
            Assert.Contains(door.Id + ": Single-Flush: Blank", shown.Single());
        }

        [Fact]
        public void CmdBruttoArea_RunTwice_BindsTheParameterOnce()
        {
            // Starts with no config folder, so the first run must create the shared parameter
            // file.
            Dialogs.Fresh(".config/BelvezoQTO");
            var (doc, wall, window, _) = Model();

            Run(doc);
            Run(doc);

            var file = Path.Combine(Dialogs.Home, ".config/BelvezoQTO/SharedParameters.txt");
            Assert.Equal(file, doc.Application.SharedParametersFilename);
            // The file lies under the config folder, is set as the application's shared parameter
            // file, and after two runs holds exactly one PARAM line for BelvezoArea.
            Assert.Single(File.ReadAllLines(file), l => l.StartsWith("PARAM\t") && l.Split('\t')[2] == "BelvezoArea");
            Assert.Equal(1, doc.ParameterBindings.Size);
            foreach (var e in new Element[] { wall, window })
                Assert.Single(e.Parameters, p => p.Definition.Name == "BelvezoArea");
        }
    }
}
