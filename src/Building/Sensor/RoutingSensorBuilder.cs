/*
 * Checks whether a routing sensor may go on the cell under the cursor, then places it on plain
 * track or inside an autoblock. EvaluateTopology runs the base check first, because that check
 * sets expandedNode and gridCellToUpdate. It then narrows the result by node kind. Build reads the
 * same expandedNode to choose a path, so it must follow a successful evaluation on the same cell.
 * Both paths get a TrackAccessoryContainer from the base class, create the sensor through
 * GameBoard and mark grid content. Build then records the sensor as built from inventory and fires
 * TrackAccessoryBuilt.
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
    public class RoutingSensorBuilder : TrackAccessoryBuilder<BoardRoutingSensor, RoutingSensorItem>
    {
        /// <summary>
        /// Message shown when the container resolved for this cell already holds a routing sensor.
        /// </summary>
        public CachedLocalizedString LsRoutingSensorAlreadyBuilt;

        protected override void EvaluateTopology(out bool canBuild, out CachedLocalizedString buildingMessage)
        {
            canBuild = false;
            buildingMessage = null;
            // Must run first: the base resolves expandedNode for the switch below, and its refusal
            // message is passed through unchanged.
            base.EvaluateTopology(out var canBuildBase, out var buildingMessageBase);
            if (!canBuildBase)
            {
                buildingMessage = buildingMessageBase;
                return;
            }
            switch (expandedNode)
            {
                // Only non-station track is accepted; a station track falls through to the next
                // case and is refused.
                case Railroad.Track track when track.Station == null:
                    canBuild = true;
                    return;
                case Railroad.Track _:
                    buildingMessage = LsOnPlainTrackOnly;
                    return;
                // A container is reached when the tile already carries a sensor, because the base
                // uses that sensor's BelongsTo. Only one routing sensor is allowed per container.
                case TrackAccessoryContainer trackAccessoryContainer:
                    if (trackAccessoryContainer.RoutingSensor == null)
                    {
                        canBuild = true;
                        return;
                    }
                    buildingMessage = LsRoutingSensorAlreadyBuilt;
                    return;
                // A bare autoblock is accepted; its container is obtained during Build.
                case Railroad.AutoBlock _:
                    canBuild = true;
                    return;
                default:
                    // Any node kind not matched above throws.
                    throw new ArgumentOutOfRangeException(nameof(expandedNode));
            }
        }

        public override GameGrid.TypeToBuild TypeToBuild => GameGrid.TypeToBuild.RoutingSensor;

        public override void Build()
        {
            // A track, or a container without an autoblock, goes to BuildOnTrack. An autoblock, or
            // a container owned by one, goes to BuildInAutoBlock with that autoblock.
            var routingSensor = expandedNode switch
            {
                Railroad.Track _ => BuildOnTrack(),
                TrackAccessoryContainer { AutoBlock: null } => BuildOnTrack(),
                Railroad.AutoBlock autoBlock => BuildInAutoBlock(autoBlock),
                TrackAccessoryContainer { AutoBlock: not null } trackAccessoryContainer => BuildInAutoBlock(
                    trackAccessoryContainer.AutoBlock),
                _ => throw new InvalidOperationException("Building neither on track nor in autoblock. OnCellEnter omitted?")
            };
            // Marks the sensor as built from the inventory item reported in ItemsToBuy.
            SetBuiltFromInventory(routingSensor);
            
            Deps.EventManager.TriggerEvent(Deps.EventManager.TrackAccessoryBuilt, routingSensor);
        }

        private RoutingSensor BuildOnTrack()
        {
            Debug.LogFormat($"Placing routing sensor on track: {gridCellToUpdate.GetPoint()}");
            // A track is split at the cursor point to insert a new container; an existing
            // container is reused.
            var trackAccessoryContainer = GetTrackAccessoryContainer();
            var routingSensor = (RoutingSensor) GameBoard.CreateTrackAccessory(trackAccessoryContainer,
                Game.Railroad.TrackAccessory.AccessoryType.RoutingSensor);
            // Adds the routing sensor content to the cursor cell next to the existing track.
            gridCellToUpdate.AddSensorToTrack(GridCell.ContentType.RoutingSensor);
            return routingSensor;
        }

        private AutoBlockRoutingSensor BuildInAutoBlock(Railroad.AutoBlock autoBlock)
        {
            Debug.LogFormat($"Placing routing sensor into autoblock: {gridCellToUpdate.GetPoint()}");
            // The sensor's grid cell comes from the autoblock, not from the cursor cell.
            var defaultSensorGridCell = GameGrid.GetGridCellForAutoBlockSensor(autoBlock);
            var trackAccessoryContainer = GetTrackAccessoryContainer();
            var sensor = (AutoBlockRoutingSensor) GameBoard.CreateTrackAccessory(trackAccessoryContainer,
                Game.Railroad.TrackAccessory.AccessoryType.AutoblockRoutingSensor);
            defaultSensorGridCell.AddSensorToAutoblock(GridCell.ContentType.AutoBlockRoutingSensor);
            // Required so that routingSensor is accessible via trackAccessoryContainer.RoutingSensor:
            trackAccessoryContainer.AddTrackAccessory(sensor);
            return sensor;
        }

        /// <summary>
        /// No direct payment; the cost goes through the single item that the base sets up in
        /// ItemsToBuy.
        /// </summary>
        public override int? AmountToPay() => null;
    }
}
