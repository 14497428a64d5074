/*
 * Drives the room export step by step over a small model and checks the table it builds. Two
 * rooms, 10 and 12 ft wide and 8 ft deep, share one wall, and each room's boundary walls are kept
 * with their lengths. BruttoArea's private steps are called by reflection in their run order, with
 * the height dialog answered, up to the object array that would go to Excel. Each room's block of
 * rows must list its walls with brutto and netto areas in square metres, followed by the doors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ExcelTest2;
using Xunit;

namespace QtoTests
{
    public class RoomExportTests
    {
        /// <summary>
        /// M2 converts square feet to square metres; RoomHeight and WallHeight differ so that the
        /// table shows which height was used.
        /// </summary>
        private const double M2 = 0.09290304, RoomHeight = 9, WallHeight = 10, DoorArea = 21;
        private readonly Document doc = new Document("Rooms");
        private readonly Level level = new Level("Level 1", 0);
        private readonly WallType type = new WallType("Generic 200", 0.656);
        private readonly Wall shared;
        private readonly List<(Room room, Dictionary<int, double> wallLengths)> rooms = new List<(Room, Dictionary<int, double>)>();

        /// <summary>Rooms A (x 0..10) and B (x 10..22), 8 ft deep, sharing the wall at x = 10.</summary>
        public RoomExportTests()
        {
            // The shared wall is made once and reused by both rooms' segments on x = 10, so its id
            // appears under each room.
            shared = doc.Add(new Wall(type, level, new XYZ(10, 0, 0), new XYZ(10, 8, 0), WallHeight));
            AddRoom("A", 0, 10);
            AddRoom("B", 10, 22);
        }

        private void AddRoom(string number, double x0, double x1)
        {
            var c = new[] { new XYZ(x0, 0, 0), new XYZ(x1, 0, 0), new XYZ(x1, 8, 0), new XYZ(x0, 8, 0) };
            var segments = c.Select((p, i) =>
            {
                // Segment i runs from corner i to the next one, and the fourth wraps back to the
                // first; a segment along x = 10 is the shared wall, and every other segment gets a
                // wall of its own.
                var q = c[(i + 1) % 4];
                var wall = p.X == 10 && q.X == 10 ? shared : doc.Add(new Wall(type, level, p, q, WallHeight));
                return new BoundarySegment(wall.Id, Line.CreateBound(p, q));
            }).ToArray();
            var room = doc.Add(new Room("Office", number, level, RoomHeight));
            room.AddBoundaryLoop(segments);
            // Maps each boundary wall id to its segment length; for room A these are 10, 8, 10 and
            // 8.
            rooms.Add((room, segments.ToDictionary(s => s.ElementId.IntegerValue, s => s.GetCurve().Length)));
        }

        private FamilyInstance AddDoor(Wall host, double? belvezoArea)
        {
            var door = doc.Add(new FamilyInstance(new FamilySymbol("Single-Flush", "0915 x 2134", BuiltInCategory.OST_Doors), host));
            // With null, the door gets no BelvezoArea parameter at all.
            if (belvezoArea != null) door.AddParameter("BelvezoArea", StorageType.Double, belvezoArea, ParameterType.Area);
            // Places the door between rooms A and B in the New Construction phase.
            door.SetRooms(doc.Phases.Single(p => p.Name == "New Construction"), rooms[0].room, rooms[1].room);
            return door;
        }

        /// <summary>ExportRooms' steps in its order, up to the table it hands to WriteToExcel (which needs COM).</summary>
        private object[,] Table(Action<HeightAsk> answer)
        {
            var export = new BruttoArea { doc = doc };
            object Call(string name, params object[] args)
            {
                // Unwrapping TargetInvocationException lets a step's own exception, such as the
                // height-setting error, reach the test with its original stack; the throw after it
                // is never reached.
                try { return typeof(BruttoArea).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(export, args); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
            }
            // The answer is armed before GetHeightSettings so that the height dialog is answered
            // from inside its message loop.
            Dialogs.Answer(answer);
            export.useRoomHeight = (bool)Call("GetHeightSettings");
            export.ExcelDynData = new Dictionary<int, KeyValuePair<Room, RoomData>>();
            export.ExcelStyle = new Dictionary<string, List<int>>
            {
                { "Room", new List<int> { 1 } }, { "UnderLine", new List<int> { 1 } }, { "UpperLine", new List<int> { 1 } },
                { "GrayIndexWallDoors", new List<int>() }
            };
            foreach (var room in export.GetRooms())
            {
                Call("GetRoomInDic", room);
                Call("GetWalls_forRoom", room);
            }
            // Netto areas are computed only after every room's walls are in ExcelDynData, using
            // the doors and windows the previous call collects.
            Call("CalculateNettoArea", Call("GetDoorsAndWindows"));
            return export.ConvertListToObjectArray(export.ExcelDynData);
        }

        /// <summary>Checks each room's block of rows: its walls with brutto = length x height and netto = brutto less the
        /// door's area in the door's wall, then the door's rows with their area cell.</summary>
        private void AssertTable(object[,] t, double height, FamilyInstance[] doors, double doorArea, object doorCell)
        {
            // Each table row is copied out as its first 15 columns; column 0 holds an int room id
            // only on the row that opens a room's block.
            var rows = Enumerable.Range(0, t.GetLength(0)).Select(i => Enumerable.Range(0, 15).Select(j => t[i, j]).ToArray()).ToList();
            var starts = rows.Select((r, i) => r[0] is int ? i : -1).Where(i => i >= 0).ToList();
            Assert.Equal(rooms.Select(r => (object)r.room.Id.IntegerValue), starts.Select(i => rows[i][0]));
            for (int k = 0; k < rooms.Count; k++)
            {
                // A block runs from just after its room row up to the next room row or the end of
                // the table.
                var block = rows.Skip(starts[k] + 1).Take((k + 1 < starts.Count ? starts[k + 1] : rows.Count) - starts[k] - 1).ToList();
                var lengths = rooms[k].wallLengths;
                var walls = block.Where(r => r[1] is int id && lengths.ContainsKey(id)).ToList();
                Assert.Equal(lengths.Keys, walls.Select(r => (int)r[1]));
                foreach (var w in walls)
                {
                    // Example: room A's 8 ft shared wall at 9 ft gives 72 sq ft = 6.689019 m2
                    // brutto, and 72 - 21 = 51 sq ft = 4.738055 m2 netto; every other wall keeps
                    // netto equal to brutto.
                    var brutto = lengths[(int)w[1]] * height * M2;
                    var netto = brutto - ((int)w[1] == shared.Id.IntegerValue ? doorArea * M2 : 0);
                    Assert.Equal(brutto, (double)w[12], 6);
                    Assert.Equal(netto, (double)w[13], 6);
                }
                // Rows whose id is not one of the room's walls must be exactly the doors, in
                // order.
                Assert.Equal(doors.Select(d => d.Id.IntegerValue), block.Where(r => r[1] is int id && !lengths.ContainsKey(id)).Select(r => (int)r[1]));
                Assert.All(block.Where(r => doors.Any(d => Equals(r[1], d.Id.IntegerValue))), r => Assert.Equal(doorCell, r[12]));
            }
        }

        [Fact]
        public void ExportRooms_TableHoldsRoomsWallsWithNettoAreaAndTheDoorUnderEachRoom()
        {
            var door = AddDoor(shared, DoorArea);
            // The door is given the same rooms in a second phase, yet it must still appear once
            // under each room.
            door.SetRooms(doc.Phases.Single(p => p.Name == "Existing"), rooms[0].room, rooms[1].room);

            var table = Table(f => Dialogs.Click(f, "Yes"));

            AssertTable(table, RoomHeight, new[] { door }, DoorArea, DoorArea * M2);
        }

        [Fact]
        public void ExportRooms_WallFoundInAnotherOpenDocument_HasThatDocumentsTypeAndLevel()
        {
            var linked = new Document("Linked", doc.Application);
            // The loop keeps adding levels until an id reaches 1100, and the linked wall takes the
            // next one.
            while (linked.Add(new Level("Unused", 0)).Id.IntegerValue < 1100) { } // ids the host does not use
            var wall = linked.Add(new Wall(new WallType("Linked 300", 0.984), new Level("Linked level", 0), new XYZ(0, -1, 0), new XYZ(10, -1, 0), WallHeight));
            // The linked wall becomes an extra boundary of room A, so its row must take its level,
            // type and category from the linked document.
            rooms[0].room.AddBoundaryLoop(new[] { new BoundarySegment(wall.Id, Line.CreateBound(new XYZ(0, -1, 0), new XYZ(10, -1, 0))) });

            var t = Table(f => Dialogs.Click(f, "Yes"));

            var row = Enumerable.Range(0, t.GetLength(0)).Single(i => Equals(t[i, 1], wall.Id.IntegerValue));
            Assert.Equal(new object[] { "Linked level", "Linked 300", "Walls" }, new[] { t[row, 2], t[row, 3], t[row, 4] });
        }

        [Fact]
        public void ExportRooms_NoTakesTheWallHeight_AnotherAnswerStopsTheExport()
        {
            var door = AddDoor(shared, DoorArea);

            AssertTable(Table(f => Dialogs.Click(f, "No")), WallHeight, new[] { door }, DoorArea, DoorArea * M2);
            // Closing the dialog without answering Yes or No makes the export throw this message.
            Assert.Equal("Error getting height setting", Assert.Throws<Exception>(() => Table(f => f.Close())).Message);
        }

        [Fact]
        public void ExportRooms_DoorsWithoutBelvezoArea_LeaveNettoEqualToBruttoAndWarnOnce()
        {
            // Two doors without the parameter must give one warning in all, netto equal to brutto,
            // and an empty area cell for each door.
            var doors = new[] { AddDoor(shared, null), AddDoor(shared, null) };
            var shown = new List<string>();
            TaskDialog.Shown = (title, text) => shown.Add(text);
            object[,] table;
            try { table = Table(f => Dialogs.Click(f, "Yes")); }
            finally { TaskDialog.Shown = null; }

            AssertTable(table, RoomHeight, doors, 0, "");
            Assert.Contains("Could not find BelvezoArea parameter!", shown.Single());
        }
    }
}
