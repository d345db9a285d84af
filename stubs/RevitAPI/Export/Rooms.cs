// Stand-in for the host's (Revit's) API: rooms and spaces, and the rooms a family instance stands
// in or opens from/to (the export's room columns). A room belongs to one phase (its
// "phaseCreated"); a family instance names its rooms by number ("room", "fromRoom", "toRoom",
// "space"), and the room of a phase is the room of that number in that phase.
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public partial class SpatialElement : Element
    {
        [JsonProperty("number")]
        internal string number;

        public string Number => number ?? "";
    }

    public partial class FamilyInstance
    {
        [JsonProperty("room")]
        internal string roomNumber;

        [JsonProperty("fromRoom")]
        internal string fromRoomNumber;

        [JsonProperty("toRoom")]
        internal string toRoomNumber;

        [JsonProperty("space")]
        internal string spaceNumber;

        public Room get_Room(Phase phase) => RoomOf(roomNumber, phase);
        public Room get_FromRoom(Phase phase) => RoomOf(fromRoomNumber, phase);
        public Room get_ToRoom(Phase phase) => RoomOf(toRoomNumber, phase);

        public Mechanical.Space Space
            => spaceNumber == null ? null : Document?.Elements.OfType<Mechanical.Space>().FirstOrDefault(s => s.Number == spaceNumber);

        private Room RoomOf(string number, Phase phase)
            => number == null || phase == null ? null
               : Document?.Elements.OfType<Room>().FirstOrDefault(r => r.Number == number && r.CreatedPhaseId == phase.Id);
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public partial class Room : SpatialElement { }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public partial class Space : SpatialElement { }
}
