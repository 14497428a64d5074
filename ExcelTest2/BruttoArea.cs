/*
 * Exports every room in the active Revit model to a new Excel sheet. Each room row is followed by
 * rows for its boundary walls, then rows for its doors and windows. ExportRooms drives one pass:
 * it asks for the height setting, then builds ExcelDynData room by room from boundary segments.
 * Next it takes each opening's area off its host wall's net area and flattens everything into a
 * 15-column object grid. ExcelStyle gathers 1-based sheet row numbers while that grid is built,
 * and StyleExcel later uses them for colours, borders, outline groups and the picture.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using CheckBox = System.Windows.Forms.CheckBox;
using Point = System.Drawing.Point;

namespace ExcelTest2
{
    public class BruttoArea
    {
        /// <summary>
        /// Feet-to-metre factor; Revit lengths are read in feet, so squared and cubed forms convert
        /// areas and volumes (10 sq ft × 0.09290304 ≈ 0.929 m2).
        /// </summary>
        public static double METER_PER_FEET = 0.3048;

        public static double M2_PER_SQFEET = METER_PER_FEET * METER_PER_FEET;
        public static double M3_PER_CUB_FEET = METER_PER_FEET * METER_PER_FEET * METER_PER_FEET;

        public UIApplication app;
        public Document doc;
        public List<ElementId> selection;
        public List<object[]> ExcelListList;
        /// <summary>
        /// Keyed by the room's element id integer value; pairs the Room with the wall and opening
        /// rows gathered for it.
        /// </summary>
        public Dictionary<int, KeyValuePair<Room, RoomData>> ExcelDynData;
        /// <summary>
        /// Named lists of 1-based Excel row numbers to style; row 1 (the header) is preloaded for
        /// room fill, underline and top border.
        /// </summary>
        public Dictionary<string, List<int>> ExcelStyle;//StyleCollection
        public bool useRoomHeight;

        /// <summary>
        /// Order matters: useRoomHeight must be set before walls are inserted, and every room's
        /// walls must exist before CalculateNettoArea looks them up by host id.
        /// </summary>
        public void ExportRooms(UIApplication app, string picturePath) // MAIN ENTRY METHOD
        {
            LogCrap.LogFront.Log.Information("BruttoArea.ExportRooms, ppath:" + picturePath);

            doc = app.ActiveUIDocument.Document;
           
            // A dialog result other than Yes or No throws, and the export stops here without
            // touching Excel.
            try { useRoomHeight = GetHeightSettings(); }
            catch (Exception ex) { LogCrap.LogFront.Log.Information($"Exeption {ex}"); return; }
            
            // Rebuilt on every run so row numbers from an earlier export don't leak into the
            // styling.
            ExcelDynData = new Dictionary<int, KeyValuePair<Room, RoomData>>();
            ExcelStyle = new Dictionary<string, List<int>>();
            ExcelStyle.Add("Room", new List<int>() { 1 });
            ExcelStyle.Add("UnderLine", new List<int>() { 1 });
            ExcelStyle.Add("UpperLine", new List<int>() { 1 });
            ExcelStyle.Add("GrayIndexWallDoors", new List<int>() { });

            var rooms = GetRooms();
            LogCrap.LogFront.Log.Information($"found #{rooms.Count} rooms.");

            int i = 0;
            foreach (Room room in rooms)
            {
                LogCrap.LogFront.Log.Information($"getting walls for room #{i++}");

                GetRoomInDic(room);
                GetWalls_forRoom(room);
            }
            var doorsAndWindows = GetDoorsAndWindows();
            CalculateNettoArea(doorsAndWindows);

            LogCrap.LogFront.Log.Information("Got 'dynamic' data");

            var xlData = ConvertListToObjectArray(ExcelDynData); //excel adjusted data
            LogCrap.LogFront.Log.Information("Converted to data Object[,]");
            
            WriteToExcel(xlData, picturePath);
            LogCrap.LogFront.Log.Information("Finished ExportRooms");
        }

        /// <summary>
        /// Maps the HeightAsk dialog result to true for "Yes" and false for "No"; any other result
        /// throws so the caller can abort.
        /// </summary>
        private bool GetHeightSettings()
        {
            var result = new HeightAsk().ShowDialog();
            if (result.ToString() != "Yes" && result.ToString() != "No") throw new Exception("Error getting height setting");
            else return result.ToString() == "Yes";
        }

        /// <summary>
        /// Get-or-create: the first call for a room adds an empty RoomData. The returned pair is a
        /// copy, but RoomData is a class, so additions through .Value land in the stored entry.
        /// </summary>
        private KeyValuePair<Room, RoomData> GetRoomInDic(Room room)
        {
            if (!ExcelDynData.ContainsKey(room.Id.IntegerValue))
            {
                ExcelDynData.Add(room.Id.IntegerValue, new KeyValuePair<Room, RoomData>(room, new RoomData()));
            }
            var roomData = ExcelDynData[room.Id.IntegerValue];
            return roomData;
        }

        /// <summary>
        /// Visits each door and window once per phase, on both its from-room and to-room side. The
        /// opening is recorded as a row in that room and its area is taken off the matching wall
        /// row there.
        /// </summary>
        private void CalculateNettoArea(List<Element> doorsAndWindows)
        {
            var showWarning = false;
            var howMany = 0;

            foreach (var element in doorsAndWindows)
            {
                if (!(element is FamilyInstance doorWindow)) continue;

                // Parameter area is in square feet and is converted to m2. Missing values count as
                // 0 and trigger a single warning dialog however many openings lack it.
                var dw_AjourArea = doorWindow.LookupParameter("BelvezoArea");
                double area;

                if (dw_AjourArea == null)
                {
                    if (!showWarning)
                    {
                        TaskDialog.Show("Error", "Could not find BelvezoArea parameter!\n(Hint: Execute 'Refresh' first, to initialize this parameter.");
                        showWarning = true;
                    }
                    howMany++;
                    area = 0;
                }
                else
                {
                    area = dw_AjourArea.AsDouble() * M2_PER_SQFEET;
                }

                LogCrap.LogFront.Log.Information($"doorWindow area, m2: {area}");

                foreach (var phase in doc.Phases)
                {
                    try
                    {
                        var FromRoomData = GetRoomData(doorWindow.get_FromRoom((Phase)phase));
                        // The id check keeps an opening to one row per room across all phases, so
                        // its area is subtracted from the wall only once.
                        if (!FromRoomData.Doors.Any(d => Equals(d.Value[(int)FamilyInstanceIndex.id], doorWindow.Id.IntegerValue))) // once per room, in however many phases
                        {
                            FromRoomData.Doors.Add(new KeyValuePair<int, object[]>(0, TransformIndex.TransformFamilyInst(doorWindow, doc)));
                            var openingHostId = doorWindow.Host.Id.IntegerValue;
                            var result = SubtracktWallArea(FromRoomData, openingHostId, area);
                            if (!result) howMany++; //if wall not found in room #1, it might be in room #2
                        }
                    }
                    catch (Exception ex) { System.Diagnostics.Debug.WriteLine("ex" + ex); }

                    try
                    {
                        var ToRoomData = GetRoomData(doorWindow.get_ToRoom((Phase)phase));
                        if (!ToRoomData.Doors.Any(d => Equals(d.Value[(int)FamilyInstanceIndex.id], doorWindow.Id.IntegerValue))) // once per room, in however many phases
                        {
                            ToRoomData.Doors.Add(new KeyValuePair<int, object[]>(0, TransformIndex.TransformFamilyInst(doorWindow, doc)));
                            var openingHostId = doorWindow.Host.Id.IntegerValue;
                            var result = SubtracktWallArea(ToRoomData, openingHostId, area);
                            if (!result) howMany++;
                        }
                    }
                    catch (Exception ex) { System.Diagnostics.Debug.WriteLine("ex" + ex); }
                }
            }
        }

        private RoomData GetRoomData(Room room)
        {
            return GetRoomInDic(room).Value;
        }

        /// <summary>
        /// Looks for the first wall row in this room whose id column equals the opening's host wall
        /// and whose net-area cell holds a double. It subtracts the opening area there, e.g. 12.5 −
        /// 1.89 = 10.61. It returns false when no such wall row exists in this room or the cell
        /// isn't a double. If the same wall appears as several segment rows, only the first is
        /// reduced.
        /// </summary>
        private bool SubtracktWallArea(RoomData roomData, int HostId, double openingArea_m2)
        {
            //find wall index
            if (roomData.Walls.Any(e => Convert.ToInt32(e.Value[(int)WallIndex.id]) == HostId))
            {
                var nullDoubleArea = roomData.Walls.First(e => Convert.ToInt32(e.Value[(int)WallIndex.id]) == HostId).Value[(int)WallIndex.nettoArea] as double?; //wall netto area, might be null
                
                if (nullDoubleArea != null)
                {
                    var wallNettoArea = (double)nullDoubleArea - openingArea_m2;
                    LogCrap.LogFront.Log.Information($"brutto {nullDoubleArea} minus opening {openingArea_m2} gives netto {wallNettoArea}");
                    // Writes back into the same object[] held by the room's list, so the change
                    // shows up in the later Excel grid.
                    roomData.Walls.First(e => Convert.ToInt32(e.Value[(int)WallIndex.id]) == HostId).Value[(int)WallIndex.nettoArea] = wallNettoArea;
                    return true;
                }
            }
            return false;
        }

        private List<Element> GetDoorsAndWindows()
        {

            // Category plus FamilyInstance filter keeps placed doors only; windows follow the same
            // way, and doors come first in the combined list.
            IList<Element> doors = new FilteredElementCollector(doc)
                                                .OfCategory(BuiltInCategory.OST_Doors)
                                                .OfClass(typeof(FamilyInstance))
                                                .ToElements();

            IList<Element> windows = new FilteredElementCollector(doc)
                                                .OfCategory(BuiltInCategory.OST_Windows)
                                                .OfClass(typeof(FamilyInstance))
                                                .ToElements();

            var doorsAndWindows = doors.ToList();
            doorsAndWindows.AddRange(windows);

            return doorsAndWindows;
        }
        
        /// <summary>
        /// A found element whose type is not in the Walls category is skipped. When GetElement
        /// returns null the segment is still inserted as a wall row.
        /// </summary>
        public void BruttoArea_InsertWall(ElementId wallId, double length_feet, Room room)
        {
            var wall = doc.GetElement(wallId);
            if (wall!=null)
            {
                if (!(doc.GetElement(wall.GetTypeId()) is ElementType WallType)
                    || WallType.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Walls) return; //filterOut non Walls
            }

            var index = TransformIndex.InsertWall(wallId, length_feet, room, useRoomHeight, doc); //insert in wall structure in currect Room instance
            GetRoomInDic(room).Value.Walls.Add(new KeyValuePair<int, object[]>(0, index));
        }

        /// <summary>
        /// Must mirror the row layout in ConvertListToObjectArray. It counts 1 header row, then per
        /// room 1 room row, 1 wall index row if there are walls, one row per wall, 1 opening index
        /// row if there are openings, and one row per opening. E.g. one room with 3 walls and 1
        /// door plus an empty room gives 1+7+1 = 9.
        /// </summary>
        private int GetCount(Dictionary<int, KeyValuePair<Room, RoomData>> list)
        {
            int count = 1;
            foreach (var item in list)
            {
                    count++;

                    var Walls = item.Value.Value.Walls.Select(w => w.Value).ToList();
                    var Doors = item.Value.Value.Doors.Select(d => d.Value).ToList();

                    if (Walls.Count != 0)
                    {
                        count++;
                    }
                    foreach (var innerPart in Walls)
                    {
                        count++;
                    }
                    if (Doors.Count != 0)
                    {
                        count++;
                    }
                    foreach (var innerPart in Doors)
                    {
                        count++;
                    }

            }
            return count;
        }

        /// <summary>
        /// Copies row cells from column 0; a row longer than the grid's 15 columns would throw.
        /// </summary>
        private void InsertRowInExcel(object[,] Excel, object[] row, int rowIndex)
        {
            for (int i = 0; i < row.Length; i++)
                Excel[rowIndex, i] = row[i];
        }

        public object[,] ConvertListToObjectArray(Dictionary<int, KeyValuePair<Room, RoomData>> list)
        {
            object[,] Excel = new object[GetCount(list), 15];

            Excel[0, 0] = "Id";
            Excel[0, 1] = "Etage";
            Excel[0, 2] = "Name";
            Excel[0, 3] = "Number";
            Excel[0, 4] = "Image";

            Excel[0, 5] = "Comments";
            Excel[0, 6] = "Occupany";
            Excel[0, 7] = "Department";
            Excel[0, 8] = "Base Finish";
            Excel[0, 9] = "Ceiling Finish";

            Excel[0, 10] = "Wall Finish";
            Excel[0, 11] = "Floor Finish";
            Excel[0, 12] = "Area m2";
            Excel[0, 13] = "Volume m3";
            Excel[0, 14] = "Perimeter m";

            int itemsCount = 1;
            foreach (var mainPart in list.OrderBy(r => r.Value.Key.Level==null ? 1e7 : r.Value.Key.Level.Elevation))
            {
                Room room = mainPart.Value.Key;
                    var roomData = mainPart.Value.Value;
                    InsertRowInExcel(Excel, TransformIndex.TransformRoom(room), itemsCount);
                    ExcelStyle["Room"].Add(itemsCount + 1);
                    itemsCount++;
                       
                    var Walls = roomData.Walls.Select(w => w.Value).ToList();
                    var Doors = roomData.Doors.Select(d => d.Value).ToList();

                    if (Walls.Count != 0)
                    {
                        // Index rows label the columns of the wall rows below; they get an
                        // underline and bold font.
                        InsertRowInExcel(Excel, TransformIndex.GetWallIndex(), itemsCount);
                        ExcelStyle["UnderLine"].Add(itemsCount + 1);
                        ExcelStyle["GrayIndexWallDoors"].Add(itemsCount + 1);
                        itemsCount++;
                    }
                    foreach (var innerPart in Walls)
                    {
                        InsertRowInExcel(Excel, (object[])innerPart, itemsCount);
                        itemsCount++;
                    }
                    if (Doors.Count != 0)
                    {
                        InsertRowInExcel(Excel, TransformIndex.IndexFamilyInst(), itemsCount);
                        ExcelStyle["UnderLine"].Add(itemsCount + 1);
                        ExcelStyle["GrayIndexWallDoors"].Add(itemsCount + 1);
                        itemsCount++;
                    }
                    foreach (var innerPart in Doors)
                    {
                        InsertRowInExcel(Excel, (object[])innerPart, itemsCount);
                        itemsCount++;
                    }

            }
            return Excel;
        }

        /// <summary>
        /// Collects all spatial elements and keeps only Rooms; other spatial element kinds are
        /// dropped.
        /// </summary>
        public List<Room> GetRooms()
        {
            List<Room> list = new List<Room>();
            FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(SpatialElement));
            foreach (Autodesk.Revit.DB.Element e in collector)
            {
                SpatialElement spatialElement = (SpatialElement)e;
                if (spatialElement is Room r)
                {
                    list.Add(r);
                }
            }
            return list;
        }

        /// <summary>
        /// Each boundary segment becomes its own wall row with its curve length in feet. A wall
        /// touching a room along two segments therefore yields two rows.
        /// </summary>
        private void GetWalls_forRoom(Room room)
        {
            SpatialElementBoundaryOptions opt = new SpatialElementBoundaryOptions(); //tmp object created for sake of API call
            foreach (IList<BoundarySegment> list in room.GetBoundarySegments(opt))
            {
                foreach (BoundarySegment boundarySeg in list)
                {
                    double dist = boundarySeg.GetCurve().Length;
                    LogCrap.LogFront.Log.Information($"wall length:{dist}");
                    BruttoArea_InsertWall(boundarySeg.ElementId, dist, room);
                }
            }
        }

        /// <summary>
        /// Logs every grid row as its index followed by bracketed cell values, for checking the
        /// exported layout.
        /// </summary>
        public static void dump2dTable(object[,] data)
        {
            for (int ix = 0; ix < data.GetLength(0); ix++)
            {
                var strLine = "";
                for (int iy = 0; iy < data.GetLength(1); iy++)
                {
                    var item = data[ix, iy];
                    strLine += $"[{item}] ";
                }
                LogCrap.LogFront.Log.Information($"<{ix}>: {strLine}");
            }
        }

        /// <summary>
        /// Reuses a running Excel if one is registered, otherwise creates a new instance from the
        /// class id. Any failure while filling or styling is logged and shown in a dialog rather
        /// than thrown.
        /// </summary>
        private void WriteToExcel(object[,] data, string picturePath)
        {
            try
            {
                // Start Excel and get Application object.
                Microsoft.Office.Interop.Excel.Application oXL = null;
                Microsoft.Office.Interop.Excel._Workbook oWB = null;
                Microsoft.Office.Interop.Excel._Worksheet oSheet = null;

                try { oXL = (Microsoft.Office.Interop.Excel.Application)System.Runtime.InteropServices.Marshal.GetActiveObject("Excel.Application"); }
                catch (Exception ex) {
                    LogCrap.LogFront.Log.Information("starting new XL, as didn't find existing running excel instance.");
                    oXL = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                    if (oXL == null) LogCrap.LogFront.Log.Information("error getting handle on XL app: Exception excel application: " + ex);
                }
                
                // Turned back on only after styling succeeds.
                oXL.ScreenUpdating = false; //Needed for speeding up creation

                oWB = oXL.Workbooks.Add(Type.Missing);
                oSheet = oWB.ActiveSheet;

                Microsoft.Office.Interop.Excel.Range c1 = (Microsoft.Office.Interop.Excel.Range)oSheet.Cells[1, 1];
                // The target range is sized exactly to the grid so assigning Value fills cells one
                // to one.
                Microsoft.Office.Interop.Excel.Range c2 = (Microsoft.Office.Interop.Excel.Range)oSheet.Cells[data.GetLength(0), data.GetLength(1)];
                Microsoft.Office.Interop.Excel.Range range = oSheet.Range[c1, c2];
                range.Value = data;
                range.Columns.AutoFit();

                StyleExcel(oSheet, picturePath);
                
                oSheet.Activate();
                // Splitting below row 1 and freezing keeps the header visible while scrolling.
                oSheet.Application.ActiveWindow.SplitRow = 1;
                oSheet.Application.ActiveWindow.FreezePanes = true;
                oXL.ScreenUpdating = true;
                oXL.Visible = true;
                dump2dTable(data);

            }
            catch (Exception ex)
            {
                LogCrap.LogFront.Log.Information("Exception Excel: " + ex.ToString());
                TaskDialog.Show("Excel Fejl", ex.ToString());
            }
        }

        /// <summary>
        /// Fills room rows and the header, then groups each room's child rows under it. It
        /// underlines and bolds the index rows, then places the picture next to the header.
        /// </summary>
        private void StyleExcel(_Worksheet oSheet, string picturePath)
        {
            LogCrap.LogFront.Log.Information("Styling excel");

            oSheet.Outline.SummaryRow = XlSummaryRow.xlSummaryAbove;
            // Tracks the previous room row. With room rows 1, 2, 8 and 12 used rows, the loop
            // groups 3:7 and the final step groups 9:12.
            var start = 2;
            foreach (int RowIndex in ExcelStyle["Room"])
            {
                Range roomRow = oSheet.Rows[RowIndex, Type.Missing];
                roomRow.Borders[XlBordersIndex.xlEdgeTop].Weight = 3d;
                if (RowIndex == 1)
                    roomRow.Interior.Color = System.Drawing.Color.FromArgb(45, 53, 60);
                else //Other rows
                {
                    roomRow.Interior.Color = System.Drawing.Color.FromArgb(10, 180, 202);

                }
                roomRow.Font.Color = 0xFFFFFF;
                roomRow.Font.Bold = true;
                // Groups only when at least one row lies between the previous room row and this
                // one; the header row is never the end of a group.
                if (start != RowIndex && RowIndex != 1 && RowIndex - start > 1)
                {
                    Range r = (oSheet.Rows[(start + 1) + ":" + (RowIndex - 1), Type.Missing] as Range);
                    r.Group();
                }
                start = RowIndex;
            }
            // The last room's child rows run to the end of the used range.
            Range lastRow = (oSheet.Rows[(start + 1) + ":" + oSheet.UsedRange.Rows.Count, Type.Missing] as Range);
            lastRow.Group();

            // Collapses the outline so only the header and room rows show; summary-above puts each
            // group's toggle at its room row.
            oSheet.Outline.ShowLevels(1, 0);

            foreach (int RowIndex in ExcelStyle["UnderLine"]) //UnderLine in Excel
            {
                // Columns A to O match the grid's 15 columns.
                var rangeStr = "A" + RowIndex.ToString() + ":O" + RowIndex.ToString();
                Range underLine = oSheet.Range[rangeStr];
                underLine.Borders[XlBordersIndex.xlEdgeBottom].Weight = 3d;
            }
            foreach (int RowIndex in ExcelStyle["GrayIndexWallDoors"])
            {
                Range indexRow = oSheet.Rows[RowIndex, Type.Missing];
                indexRow.Font.Bold = true;
            }

            //write picture in cell N (14)
            Range pictureCell = oSheet.Cells[1, 14];
            // Row 1 is enlarged to fit the 33-point-high picture placed at offset 50, 5 from the
            // top-left of column 14's header cell. The picture is embedded, not linked.
            pictureCell.EntireRow.RowHeight = 54f;

            float left = (float)pictureCell.Left;
            float top = (float)pictureCell.Top;

            oSheet.Shapes.AddPicture(picturePath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoCTrue, left + 50, top + 5, 63, 33);

            LogCrap.LogFront.Log.Information("Styling excel done");
        }
    }
}
