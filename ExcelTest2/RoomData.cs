/*
 * Holds a room's wall rows and door/window rows as cell arrays, each paired with an int key.
 */
using System.Collections.Generic;

namespace ExcelTest2
{
    public class RoomData
    {
        public List<KeyValuePair<int, object[]>> Walls { get; set; } = new List<KeyValuePair<int, object[]>>();
        public List<KeyValuePair<int, object[]>> Doors { get; set; } = new List<KeyValuePair<int, object[]>>();
    }
}
