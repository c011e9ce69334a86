/*
 * Enumerates seven timetable column identifiers, and Default is value zero.
 */
namespace Game.Hud.Detail.EditorTimetable{

    public enum TimetableColumns{
        Default, Number, Origin, Destination, Departure, Arrival, Occurrence, 
    }
}
