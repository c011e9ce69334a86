/*
 * Places a departure sensor on a station platform track and turns on automation for that platform.
 * EvaluateTopology reuses the base check and rewrites its generic refusal into platform-specific
 * messages. It then requires a bare track that belongs to a station whose platform has no
 * automation yet. It stores that track in trackToBuildAt and moves gridCellToUpdate, and Build
 * uses both, so Build must follow a successful evaluation on the same cell. Grid cells in an older
 * symbol layout are detected, rejected when malformed and rewritten when built over. OnCellExit
 * clears the stored track together with the base state.
 */
using Game.Board;
using Game.Board.Build;
using Game.Board.Sensor;
using Game.Railroad;
using Game.Railroad.Sensor;
using UnityEngine;
using Utils;

namespace Game.Building.Sensor
{
    public class DepartureSensorBuilder : TrackAccessoryBuilder<BoardDepartureSensor, DepartureSensorItem>
    {
        /// <summary>
        /// Shown when an older-format station cell doesn't have the expected platform number and
        /// platform cells to its east.
        /// </summary>
        public CachedLocalizedString LsCannotBuildStationSensor;
        /// <summary>
        /// Shown when the platform's automation is already on, or a departure sensor already sits
        /// on the cell.
        /// </summary>
        public CachedLocalizedString LsPlatformAlreadyHasStationSensor;
        public CachedLocalizedString LsCantBuildSensorOutsidePlatform;

        /// <summary>
        /// Set only by a successful EvaluateTopology, read by Build, and reset to null in
        /// OnCellExit.
        /// </summary>
        private Railroad.Track trackToBuildAt;

        protected override void EvaluateTopology(out bool canBuild, out CachedLocalizedString buildingMessage)
        {
            canBuild = false;
            buildingMessage = null;
            base.EvaluateTopology(out var canBuildBase, out var buildingMessageBase);
            if (!canBuildBase)
            {
                // The base refused because the tile is not plain track. If no departure sensor
                // board node is on the cell, the cursor is off a platform; otherwise the platform
                // already has its sensor.
                if (buildingMessageBase == LsOnPlainTrackOrAutoblockOnly)
                {
                    buildingMessage = GetBoardNode<BoardDepartureSensor>() == null
                        ? LsCantBuildSensorOutsidePlatform
                        : LsPlatformAlreadyHasStationSensor;
                }
                else
                {
                    buildingMessage = buildingMessageBase;
                }
                return;
            }
            // Autoblocks and containers are refused; only a bare track can carry this sensor.
            if (!(expandedNode is Railroad.Track track))
            {
                buildingMessage = LsCantBuildSensorOutsidePlatform;
                return;
            }
            trackToBuildAt = track;
            // The sensor cell is one step east of the track's first endpoint grid point, so it can
            // differ from the cursor cell.
            gridCellToUpdate = GameGrid.GetGridCell(trackToBuildAt.EndPointGridPoints[0]).Move(GridDirection.E);
            if (trackToBuildAt.Station == null)
            {
                buildingMessage = LsCantBuildSensorOutsidePlatform;
                return;
            }
            // Automation being enabled for this StationNumber means the platform is already
            // fitted, so a second sensor is refused.
            if (trackToBuildAt.Station.AutomationEnabled(trackToBuildAt.StationNumber))
            {
                buildingMessage = LsPlatformAlreadyHasStationSensor;
                return;
            }
            //For backwards compatibility: check old format and fail building if set
            if (OldFormatFixNeeded(out var east, out var east2) && !(GameBoard.IsPlatformNumberIndication(east.Symbol) && east2.Content == GridCell.ContentType.Platform))
            {
                buildingMessage = LsCannotBuildStationSensor;
                return;
            }
            canBuild = true;
        }

        public override GameGrid.TypeToBuild TypeToBuild => GameGrid.TypeToBuild.DepartureSensor;

        public override void Build()
        {
            Debug.LogFormat($"Placing departure sensor: {gridCellToUpdate.GetPoint()}");
            //For backwards compatibility: update old format if detected when rebuilding
            if (OldFormatFixNeeded(out var east, out var east2))
            {
                //Rewrite grid symbols to new format
                east2.Symbol = east.Symbol;
                // Order matters: east's symbol is copied into east2 before east is overwritten
                // with the station indication from gridCellToUpdate.
                east.Symbol = gridCellToUpdate.Symbol;
            }

            // Unlike the other sensors, this one is created directly on the track at the stored
            // point, not inside a container.
            var station = (DepartureSensor) GameBoard.CreateTrackAccessory(
                trackToBuildAt,
                gridCellToUpdate.GetPoint(),
                Game.Railroad.TrackAccessory.AccessoryType.DepartureSensor
            );
            // Content is set outright, replacing the platform content; the bulldozer later
            // restores Platform.
            gridCellToUpdate.Content = GridCell.ContentType.DepartureSensor;
            // Switches on automation for this track's platform with the new sensor; the next
            // evaluation of this platform is then refused at the AutomationEnabled check.
            trackToBuildAt.Station.ActivateAutomation(trackToBuildAt, station);
            SetBuiltFromInventory(station);

            Deps.EventManager.TriggerEvent(Deps.EventManager.TrackAccessoryBuilt, station);
        }

        public override int? AmountToPay() => null;

        public override void OnCellExit()
        {
            base.OnCellExit();
            // Dropping the track stops a later Build on another cell from reusing it.
            trackToBuildAt = null;
        }

        /// <summary>
        /// Returns true whenever gridCellToUpdate shows a station indication symbol, and then also
        /// returns the next two cells to the east. Otherwise both outputs are null.
        /// </summary>
        private bool OldFormatFixNeeded(out GridCell east, out GridCell east2)
        {
            east = null;
            east2 = null;
            if (!GameBoard.IsStationIndication(gridCellToUpdate.Symbol))
            {
                return false;
            }
            east = gridCellToUpdate.Move(GridDirection.E);
            east2 = east.Move(GridDirection.E);
            return true;
        }
    }
}
