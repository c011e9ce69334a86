/*
 * Removes a departure sensor. It removes the accessory from the board, switches off automation for
 * the platform of the track on the same cell, and returns the grid cell to plain platform content.
 */
using Game.Board;
using Game.Board.Build;
using Game.Board.Sensor;
using Game.Railroad;
using Game.Railroad.Sensor;

namespace Game.Building.Sensor
{
    public class DepartureSensorBulldozer : TrackAccessoryBulldozer<BoardDepartureSensor, DepartureSensorItem>
    {
        public override void BulldozeWithoutChecks()
        {
            var departureSensorBoardNode = GetOwnBoardNode();
            GameBoard.RemoveTrackAccessory(departureSensorBoardNode.TrackAccessory);
            var track = GetBoardNode<BoardTrack>();
            track.Track.Station.DeactivateAutomation(track.Track.StationNumber);
            var gridCell = GetGridCell();
            gridCell.Content = GridCell.ContentType.Platform;
            // The symbol is looked up from the content through the reverse map, so content and
            // symbol stay in step.
            gridCell.Symbol = TrackDefinition.ContentMapReversed[gridCell.Content];
        }
    }
}
