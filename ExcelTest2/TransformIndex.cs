/*
 * Turns Revit elements (family instances, rooms, walls and furniture) into fixed-length object
 * arrays, one array per spreadsheet row, and builds matching header rows. Each row builder writes
 * values at positions given by the enums at the bottom of the file, so a data row and its header
 * line up column by column. Revit returns lengths, areas and volumes in feet-based internal units,
 * and the code converts them to meters, square meters and cubic meters with the shared factors.
 * Wall ids are looked up in the given document first and then in every document open in the
 * application.
 */
using LogCrap;
using System;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB;

namespace ExcelTest2
{
    public static class TransformIndex
    {
        /// <summary>
        /// The area and volume factors are computed from this value once, at static initialization:
        /// 0.3048² = 0.09290304 and 0.3048³ = 0.028316846592. Assigning a new value to this field
        /// later leaves the other two unchanged.
        /// </summary>
        public static double METER_PER_FEET = 0.3048; 
        public static double M2_PER_SQFEET = METER_PER_FEET * METER_PER_FEET;
        public static double M3_PER_CUB_FEET = METER_PER_FEET * METER_PER_FEET * METER_PER_FEET;

        /// <summary>
        /// Builds a 13-slot row for a family instance. Every slot starts as an empty string, so any
        /// column the code does not fill shows blank, and a null famElem gives an all-blank row.
        /// The host wall id is filled only when the element type resolves.
        /// </summary>
        public static object[] TransformFamilyInst(FamilyInstance famElem, Document doc)
        {
            object[] cells = new object[13]; for (int i = 0; i < cells.Length; i++) cells[i] = "";
            if (famElem != null)
            {
                cells[(int)FamilyInstanceIndex.id] = famElem.Id.IntegerValue;
                // The null-conditional operator puts null in the cell when the level id does not
                // resolve to an element.
                cells[(int)FamilyInstanceIndex.etage] = doc.GetElement(famElem.LevelId)?.Name;
                cells[(int)FamilyInstanceIndex.name] = famElem.Name;
                ElementType eT = doc.GetElement(famElem.GetTypeId()) as ElementType;   // Get element type
                if (eT != null)
                {
                    cells[(int)FamilyInstanceIndex.type] = eT.get_Parameter(BuiltInParameter.SYMBOL_NAME_PARAM).AsString();   // Get type name
                    if (eT.Category != null)
                    {
                        // The Family column gets the category name of the type, not a family name.
                        cells[(int)FamilyInstanceIndex.family] = eT.Category.Name;    // Family category name
                    }
                    cells[(int)FamilyInstanceIndex.wallId] = famElem.Host.Id.IntegerValue;
                }
                // BelvezoArea (opening area)
                Parameter ajourAreaParameter = famElem.LookupParameter("BelvezoArea");
                // The area is read in square feet and converted, so 10.7639 sq ft becomes about
                // 1.0 m2. If the instance has no BelvezoArea parameter, the cell keeps its empty
                // string.
                if (ajourAreaParameter != null) cells[(int)FamilyInstanceIndex.area] = ajourAreaParameter.AsDouble() * M2_PER_SQFEET;
            }
            return cells;
        }

        /// <summary>
        /// Header row for TransformFamilyInst, with the same 13 slots. Both slot 0 and slot 4 read
        /// "Family". Slots 7–11 have no enum member and stay blank in the data rows too.
        /// </summary>
        public static object[] IndexFamilyInst()
        {
            object[] cells = new object[13]; 
            cells[(int)FamilyInstanceIndex.family1] = "Family";
            cells[(int)FamilyInstanceIndex.id] = "Id";
            cells[(int)FamilyInstanceIndex.etage] = "Etage";
            cells[(int)FamilyInstanceIndex.type] = "Type";
            cells[(int)FamilyInstanceIndex.family] = "Family";
            cells[(int)FamilyInstanceIndex.name] = "Name";
            cells[(int)FamilyInstanceIndex.wallId] = "Wall ID";
            // rest is empty.
            cells[7] = "";
            cells[8] = "";
            cells[9] = "";
            cells[10] = "";
            cells[11] = "";
            cells[(int)FamilyInstanceIndex.area] = "Area m2";
            return cells;
        }

        /// <summary>
        /// Builds a 15-slot room row with no pre-fill. A slot is left null when its parameter is
        /// absent, and slot 4 has no RoomIndex member, so it is always null. If reading the number
        /// or name throws, the error is logged, those two cells stay null and the rest of the row
        /// is still built.
        /// </summary>
        public static object[] TransformRoom(Autodesk.Revit.DB.Architecture.Room room)
        {
            object[] cells = new object[15]; 
            cells[(int)RoomIndex.id] = room.Id.IntegerValue;
            if (room.Level != null) cells[(int)RoomIndex.level] = room.Level.Name;
            try {
                cells[(int)RoomIndex.roomNumber] = room.Number;
                // Removes the room number from the displayed name, so Name "Kitchen 101" with
                // Number "101" becomes "Kitchen".
                cells[(int)RoomIndex.name] = room.Name.Replace(" "+room.Number, "");
            } catch (Exception e)
            {
                LogCrap.LogFront.Log.Information("Shitty room: " + room.Id.ToString() +" " + e.Message);
            }
            // comments
            Parameter commentsParameter = room.LookupParameter("Comments");
            if (commentsParameter != null) cells[(int)RoomIndex.comments] = commentsParameter.AsString();
            // occupancy
            Parameter occupancyParameter = room.LookupParameter("Occupancy");
            if (occupancyParameter != null) cells[(int)RoomIndex.occupancy] = occupancyParameter.AsString();
            // department
            Parameter deptParameter = room.LookupParameter("Department");
            if (deptParameter != null) cells[(int)RoomIndex.department] = deptParameter.AsString();
            // base finish
            Parameter baseFinishParameter = room.LookupParameter("Base Finish");
            if (baseFinishParameter != null) cells[(int)RoomIndex.baseFinish] = baseFinishParameter.AsString();
            // ceiling finish
            Parameter ceilingFinishParameter = room.LookupParameter("Ceiling Finish");
            if (ceilingFinishParameter != null) cells[(int)RoomIndex.ceilingFinish] = ceilingFinishParameter.AsString();
            // wall finish
            Parameter wallFinishParameter = room.LookupParameter("Wall Finish");
            if (wallFinishParameter != null) cells[(int)RoomIndex.wallFinish] = wallFinishParameter.AsString();
            // floor finish
            Parameter floorFinishParameter = room.LookupParameter("Floor Finish");
            if (floorFinishParameter != null) cells[(int)RoomIndex.floorFinish] = floorFinishParameter.AsString();

            // Worked conversions: 100 sq ft gives 9.290304 m2, 1000 cu ft gives 28.316846592 m3,
            // and a 40 ft perimeter gives 12.192 m.
            double area_m2 = room.Area * M2_PER_SQFEET;
            cells[(int)RoomIndex.area] = area_m2;
            double vol_m3 = room.Volume * M3_PER_CUB_FEET;
            cells[(int)RoomIndex.volume] = vol_m3;
            double perim_meter = room.Perimeter * METER_PER_FEET;
            cells[(int)RoomIndex.perimeter] = perim_meter;

            LogCrap.LogFront.Log.Information($"area_m2: [{area_m2}] vol_m3: [{vol_m3}] perim_meter: [{perim_meter}]");

            return cells;
        }

        /// <summary>
        /// Returns the element from doc if it is there. Otherwise it tries each document open in
        /// the application in turn and returns the first match, or null if none has the id.
        /// </summary>
        static Element GetElement(ElementId ElemId, Document doc)
        {
            if (doc.GetElement(ElemId) != null) return doc.GetElement(ElemId);
            else
            {
                foreach (Document m in doc.Application.Documents)
                {
                    if (m.GetElement(ElemId) != null) return m.GetElement(ElemId);
                }
                return null;
            }
        }

        /// <summary>
        /// Builds a 14-slot wall row. length_feet comes from the caller and not from the wall, so
        /// the same wall can appear with different lengths. If the wall id resolves nowhere, the
        /// row holds only the id, "Unknown Wall" and the converted length.
        /// </summary>
        public static object[] InsertWall(ElementId wallId, double length_feet, Autodesk.Revit.DB.Architecture.Room room, bool useRoomHeight, Document doc)
        {
            Element wall = GetElement(wallId, doc);
            object[] cells = new object[14];
            if (wall != null)
            {
                cells[(int)WallIndex.walls] = "";
                cells[(int)WallIndex.id] = wall.Id.IntegerValue;
                // The wall's own Document is used here because GetElement may have found the wall
                // in a document other than doc.
                if (wall.Document.GetElement(wall.LevelId) != null) cells[(int)WallIndex.etage] = wall.Document.GetElement(wall.LevelId).Name;
                cells[(int)WallIndex.name] = wall.Name;

                ElementType eT = wall.Document.GetElement(wall.GetTypeId()) as ElementType;   // Get element type
                if (eT != null)
                {
                    cells[(int)WallIndex.type] = eT.get_Parameter(BuiltInParameter.SYMBOL_NAME_PARAM).AsString();   // Get type name
                    if (eT.Category != null)
                    {
                        cells[(int)WallIndex.family] = eT.Category.Name;    // Family category name
                    }

                    Parameter functionParameter = eT.LookupParameter("Function");
                    // AsValueString gives the display text of the Function value rather than its
                    // stored number.
                    if (functionParameter != null) cells[(int)WallIndex.function] = functionParameter.AsValueString();

                    Parameter widthParameter = eT.LookupParameter("Width"); // wall width is type parameter
                    if (widthParameter != null)
                    {
                        // Width is a type parameter held in feet, so 0.65617 ft becomes about 0.2
                        // m.
                        double w = widthParameter.AsDouble() * METER_PER_FEET;
                        cells[(int)WallIndex.width] = w;
                    }
                }

                double length_meter = length_feet * METER_PER_FEET;
                cells[(int)WallIndex.length] = length_meter;

                // Area = Length * Height
                double height_feet = 0.0;
                // Height comes from the room's Unbounded Height or the wall's Unconnected Height.
                // If the chosen parameter is missing, height stays 0 and both area cells are 0.
                if (useRoomHeight)
                {
                    Parameter heightParameter = room.LookupParameter("Unbounded Height"); // roomHeight is instance param
                    if (heightParameter != null) height_feet = heightParameter.AsDouble();
                }
                else
                {
                    Parameter heightParameter = wall.LookupParameter("Unconnected Height"); // wallHeight is instance param
                    if (heightParameter != null) height_feet = heightParameter.AsDouble();
                }

                // Example: a height of 10 ft and a length of 20 ft give 200 sq ft × 0.09290304 =
                // 18.580608 m2.
                double area_m2 = height_feet * length_feet * M2_PER_SQFEET;
                // The gross and net area columns get the same value.
                cells[(int)WallIndex.bruttoArea] = cells[(int)WallIndex.nettoArea] = area_m2;
            }
            else
            {
                cells[(int)WallIndex.walls] = "";
                cells[(int)WallIndex.id] = wallId.IntegerValue;
                cells[(int)WallIndex.family] = "Unknown Wall";
                cells[(int)WallIndex.length] = length_feet * METER_PER_FEET;
            }

            return cells;
        }

        /// <summary>
        /// Header for InsertWall rows. Slots 9–11 have no WallIndex member and stay blank.
        /// </summary>
        public static object[] GetWallIndex()
        {
            object[] cells = new object[14];
            cells[(int)WallIndex.walls] = "Walls";
            cells[(int)WallIndex.id] = "Id";
            cells[(int)WallIndex.etage] = "Etage";
            cells[(int)WallIndex.type] = "Type";
            cells[(int)WallIndex.family] = "Family";
            cells[(int)WallIndex.name] = "Name";
            cells[(int)WallIndex.function] = "Function";
            cells[(int)WallIndex.length] = "Length m";
            cells[(int)WallIndex.width] = "Width m";
            cells[9] = "";
            cells[10] = "";
            cells[11] = "";
            cells[(int)WallIndex.bruttoArea] = "Brutto Area m2";
            cells[(int)WallIndex.nettoArea] = "Netto Area m2";
            return cells;
        }

        /// <summary>
        /// Builds a 7-slot furniture row. Fi is dereferenced straight away, so it must not be null.
        /// The CCS column is read from the type parameter CCSTypeID_Type and stays null when the
        /// type or the parameter is missing.
        /// </summary>
        public static object[] InsertFurniture(FamilyInstance Fi, Document doc)
        {
            object[] cells = new object[7];
            cells[(int)FurnitureIndex.furniture] = "";
            cells[(int)FurnitureIndex.id] = Fi.Id.IntegerValue;
            cells[(int)FurnitureIndex.etage] = doc.GetElement(Fi.LevelId)?.Name;

            // Get element type
            ElementType eT = doc.GetElement(Fi.GetTypeId()) as ElementType;

            if (eT != null)
            {
                // Get type name
                cells[(int)FurnitureIndex.type] = eT.get_Parameter(BuiltInParameter.SYMBOL_NAME_PARAM).AsString();

                if (eT.Category != null)
                {
                    // Family category name
                    cells[(int)FurnitureIndex.family] = eT.Category.Name;
                }

                Parameter ccsParameter = eT.LookupParameter("CCSTypeID_Type");
                if (ccsParameter != null) cells[(int)FurnitureIndex.ccs] = ccsParameter.AsString();
            }
            cells[(int)FurnitureIndex.name] = Fi.Name;
            return cells;
        }

        /// <summary>
        /// Header for InsertFurniture rows. The name column is labelled "Navn", unlike the other
        /// headers.
        /// </summary>
        public static object[] GetFurnitureIndex()
        {
            object[] cells = new object[7];
            cells[(int)FurnitureIndex.furniture] = "";
            cells[(int)FurnitureIndex.id] = "Id";
            cells[(int)FurnitureIndex.etage] = "Etage";
            cells[(int)FurnitureIndex.type] = "Type";
            cells[(int)FurnitureIndex.family] = "Family";
            cells[(int)FurnitureIndex.name] = "Navn";
            cells[(int)FurnitureIndex.ccs] = "CCS";
            return cells;
        }
    }

    /// <summary>
    /// Each enum gives the array position of a column. A gap in the numbers, here 9–11, is a column
    /// that neither the row nor the header ever fills.
    /// </summary>
    enum WallIndex : int
    {
        walls = 0,
        id = 1,
        etage = 2,
        type = 3,
        family = 4,
        name = 5,
        function = 6,
        length = 7,
        width = 8,
        bruttoArea = 12,
        nettoArea = 13
    }

    enum FurnitureIndex : int
    {
        furniture = 0,
        id = 1,
        etage = 2,
        type = 3,
        family = 4,
        name = 5,
        ccs = 6
    }

    /// <summary>
    /// RoomIndex has no member with value 4, so that column stays empty in every room row.
    /// </summary>
    enum RoomIndex : int
    {
        id = 0,
        level = 1,
        name = 2,
        roomNumber = 3,
        comments = 5,
        occupancy = 6,
        department = 7,
        baseFinish = 8,
        ceilingFinish = 9,
        wallFinish = 10,
        floorFinish = 11,
        area = 12,
        volume = 13,
        perimeter = 14
    }

    /// <summary>
    /// family1 is used only for the header text at slot 0. TransformFamilyInst never writes it, so
    /// that slot keeps its empty string.
    /// </summary>
    enum FamilyInstanceIndex : int
    {
        family1 = 0,
        id = 1,
        etage = 2,
        type = 3,
        family = 4,
        name = 5,
        wallId = 6,
        area = 12
    }
}
