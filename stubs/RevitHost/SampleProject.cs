// The example host standing in for Revit (a CAD host program, not rebuilt here); it does Revit's
// part and no more. The sample project it opens, built in code with the stand-in's model-building
// API (stubs/RevitAPI/DB.cs). Feet:
//   Levels "Level 1" (0) and "Level 2" (10); rooms and inserts use the last phase, "New Construction".
//   Wall type "Generic - 200mm" (Basic Wall, Width 0.656, Function Exterior); seven walls on
//   Level 1, each 10 long, 10 high, around Room A "Office 101" (x 0..10) and Room B "Storage 102"
//   (x 10..20), y 0..10, sharing the wall at x = 10. Unbounded Height 10: area 100, volume 1000.
//   Door 3 x 7 in the shared wall (y 3.5..6.5), Room A to Room B; window 4 x 3 in A's south wall
//   (x 3..7, z 3..6), outside to Room A; opening 2 x 2 in B's east wall (y 4..6, z 4..6). Each is a
//   box through the wall. A wall's Area is net of its inserts, as in Revit (79, 88, 96, else 100).
// Ids: phases 1000-1001, project information 1002, levels 1003-1004, wall type 1005, walls
// 1006-1012 (south A, south B, east, north B, north A, west, shared), rooms 1013-1014, door 1016,
// window 1018 (their types 1015, 1017), opening 1019.
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace RevitHost
{
    public static class SampleProject
    {
        public static Document Create()
        {
            var doc = new Document("Sample Project");
            string[] info = { "Example Architects", "Architecture", "Block A", "A. Author", "1 Sample Street, Sampletown", "Sample Project", "2020-001" };
            for (int i = 0; i < info.Length; i++) // Organization Name .. Project Number
                doc.ProjectInformation.AddParameter(BuiltInParameter.PROJECT_ORGANIZATION_NAME + i, StorageType.String, info[i]);
            var phase = doc.Phases.get_Item(doc.Phases.Size - 1);
            var level = doc.Add(new Level("Level 1", 0));
            doc.Add(new Level("Level 2", 10));
            var wallType = doc.Add(new WallType("Generic - 200mm", 200 / 304.8));
            double t = wallType.Width / 2;

            XYZ P(double x, double y) => new XYZ(x, y, 0);
            Wall AddWall(XYZ a, XYZ b, double inserts)
            {
                var wall = new Wall(wallType, level, a, b, 10);
                wall.AddParameter(BuiltInParameter.HOST_AREA_COMPUTED, StorageType.Double, 100 - inserts, ParameterType.Area, true);
                return doc.Add(wall);
            }
            var southA = AddWall(P(0, 0), P(10, 0), 12);
            var southB = AddWall(P(10, 0), P(20, 0), 0);
            var east = AddWall(P(20, 0), P(20, 10), 4);
            var northB = AddWall(P(20, 10), P(10, 10), 0);
            var northA = AddWall(P(10, 10), P(0, 10), 0);
            var west = AddWall(P(0, 10), P(0, 0), 0);
            var shared = AddWall(P(10, 0), P(10, 10), 21);

            // Boundary segment i runs along walls[i] from corner i to corner i + 1.
            Room AddRoom(string name, string number, double x, params Wall[] walls)
            {
                var room = new Room(name, number, level, 10);
                XYZ[] c = { P(x, 0), P(x + 10, 0), P(x + 10, 10), P(x, 10) };
                room.AddBoundaryLoop(walls.Select((w, i) => new BoundarySegment(w.Id, Line.CreateBound(c[i], c[(i + 1) % 4]))).ToArray());
                room.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set("Sample room");
                room.get_Parameter(BuiltInParameter.ROOM_OCCUPANCY).Set(name);
                room.get_Parameter(BuiltInParameter.ROOM_DEPARTMENT).Set("Administration");
                return doc.Add(room);
            }
            var roomA = AddRoom("Office", "101", 0, southA, shared, northA, west);
            var roomB = AddRoom("Storage", "102", 10, southB, east, northB, shared);

            void AddInsert(string family, string type, BuiltInCategory category, Wall host, XYZ min, XYZ max, Room from, Room to)
            {
                var e = new FamilyInstance(new FamilySymbol(family, type, category), host) { Geometry = new GeometryElement(Solid.CreateBox(min, max)) };
                e.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).Set(category == BuiltInCategory.OST_Doors ? "D1" : "W1");
                e.SetRooms(phase, from, to);
                doc.Add(e);
            }
            AddInsert("Single-Flush", "36\" x 84\"", BuiltInCategory.OST_Doors, shared, new XYZ(10 - t, 3.5, 0), new XYZ(10 + t, 6.5, 7), roomA, roomB);
            AddInsert("Fixed", "48\" x 36\"", BuiltInCategory.OST_Windows, southA, new XYZ(3, -t, 3), new XYZ(7, t, 6), null, roomA);
            doc.Add(new Opening(east) { Geometry = new GeometryElement(Solid.CreateBox(new XYZ(20 - t, 4, 4), new XYZ(20 + t, 6, 6))) });
            return doc;
        }
    }
}
