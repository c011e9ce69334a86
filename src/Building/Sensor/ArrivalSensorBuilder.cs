/*
 * Checks whether an arrival sensor may go on the cell under the cursor, then places it on plain
 * track or inside an autoblock. EvaluateTopology runs the base check first, because that check
 * sets expandedNode and gridCellToUpdate. It then narrows the result by node kind. Build reads the
 * same expandedNode to choose between the track path and the autoblock path, so it must follow a
 * successful evaluation on the same cell. Both paths get a TrackAccessoryContainer from the base
 * class, create the sensor through GameBoard and mark grid content. Build then records the sensor
 * as built from inventory and fires TrackAccessoryBuilt.
 */
using System;
using Game.Board;
using Game.Board.Build;
using Game.Board.Sensor;
using Game.Railroad;
using Game.Railroad.Sensor;
using UnityEngine;
using Utils;

namespace Game.Building.Sensor
{
    public class ArrivalSensorBuilder : TrackAccessoryBuilder<BoardArrivalSensor, ArrivalSensorItem>
    {
        /// <summary>
        /// Message shown when the container resolved for this cell already holds an arrival sensor.
        /// </summary>
        public CachedLocalizedString LsArrivalSensorAlreadyBuilt;

        protected override void EvaluateTopology(out bool canBuild, out CachedLocalizedString buildingMessage)
        {
            canBuild = false;
            buildingMessage = null;
            // Must run first: the base resolves expandedNode, which every case below switches on,
            // and its refusal message is passed through unchanged.
            base.EvaluateTopology(out var canBuildBase, out var buildingMessageBase);
            if (!canBuildBase)
            {
                buildingMessage = buildingMessageBase;
                return;
            }
            switch (expandedNode)
            {
                // Plain track is accepted only when it is not part of a station; a station track
                // falls to the next case and is refused.
                case Railroad.Track track when track.Station == null:
                    canBuild = true;
                    return;
                case Railroad.Track _:
                    buildingMessage = LsOnPlainTrackOnly;
                    return;
                // A container is reached when the tile already carries a sensor, because the base
                // then uses that sensor's BelongsTo. Only one arrival sensor is allowed per
                // container.
                case TrackAccessoryContainer trackAccessoryContainer:
                    if (trackAccessoryContainer.ArrivalSensor == null)
                    {
                        canBuild = true;
                        return;
                    }
                    buildingMessage = LsArrivalSensorAlreadyBuilt;
                    return;
                // A bare autoblock with no container yet is always accepted; the container is
                // obtained during Build.
                case Railroad.AutoBlock _:
                    canBuild = true;
                    return;
                default:
                    // Any node kind not matched above throws rather than returning a refusal.
                    throw new ArgumentOutOfRangeException(nameof(expandedNode));
            }
        }

        public override GameGrid.TypeToBuild TypeToBuild => GameGrid.TypeToBuild.ArrivalSensor;

        public override void Build()
        {
            // Case order matters. A track, or a container whose AutoBlock is null, goes to
            // BuildOnTrack. An autoblock, or a container that belongs to one, goes to
            // BuildInAutoBlock with that autoblock.
            var arrivalSensor = expandedNode switch
            {
                Railroad.Track _ => BuildOnTrack(),
                TrackAccessoryContainer { AutoBlock: null } => BuildOnTrack(),
                Railroad.AutoBlock autoBlock => BuildInAutoBlock(autoBlock),
                TrackAccessoryContainer { AutoBlock: not null } trackAccessoryContainer => BuildInAutoBlock(
                    trackAccessoryContainer.AutoBlock),
                _ => throw new InvalidOperationException("Building neither on track nor in autoblock. OnCellEnter omitted?")
            };
            // Marks the created sensor as built from the inventory item that the base reports in
            // ItemsToBuy.
            SetBuiltFromInventory(arrivalSensor);

            Deps.EventManager.TriggerEvent(Deps.EventManager.TrackAccessoryBuilt, arrivalSensor);
        }

        private ArrivalSensor BuildOnTrack()
        {
            Debug.LogFormat($"Placing routing sensor on track: {gridCellToUpdate.GetPoint()}");
            // For a track, this splits the track at the cursor point and inserts a new container.
            // An existing container is reused as is.
            var trackAccessoryContainer = GetTrackAccessoryContainer();
            var arrivalSensor = (ArrivalSensor) GameBoard.CreateTrackAccessory(trackAccessoryContainer,
                Game.Railroad.TrackAccessory.AccessoryType.ArrivalSensor);
            // Grid content is added to the cursor cell itself, next to the track already drawn
            // there.
            gridCellToUpdate.AddSensorToTrack(GridCell.ContentType.ArrivalSensor);
            return arrivalSensor;
        }

        private AutoBlockArrivalSensor BuildInAutoBlock(Railroad.AutoBlock autoBlock)
        {
            Debug.LogFormat($"Placing arrival sensor into autoblock: {gridCellToUpdate.GetPoint()}");
            // In an autoblock, the sensor's grid cell is derived from the autoblock, not from the
            // cursor cell.
            var defaultSensorGridCell = GameGrid.GetGridCellForAutoBlockSensor(autoBlock);
            var trackAccessoryContainer = GetTrackAccessoryContainer();
            var sensor = (AutoBlockArrivalSensor) GameBoard.CreateTrackAccessory(trackAccessoryContainer,
                Game.Railroad.TrackAccessory.AccessoryType.AutoblockArrivalSensor);
            defaultSensorGridCell.AddSensorToAutoblock(GridCell.ContentType.AutoBlockArrivalSensor);
            // Required so that the arrival sensor is accessible via trackAccessoryContainer.ArrivalSensor:
            trackAccessoryContainer.AddTrackAccessory(sensor);
            return sensor;
        }

        /// <summary>
        /// No money is charged directly; the cost goes through the one unit of the item that the
        /// base sets up in ItemsToBuy.
        /// </summary>
        public override int? AmountToPay() => null;
    }
}
