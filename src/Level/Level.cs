/*
 * Holds one level's data: its definition, rail network, script, trains, inventory, research state,
 * rush hour settings and semaphore content. EmptyLevel builds a blank community-storage level with
 * fresh empty collections and a random identifier. ResolveTrainRefs turns text-referenced trains
 * into Train objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Game.LevelStorage.LevelContent;
using static Game.Schedule.TrainBuilder;
using Game.Train;
using static Game.Context.Ctx;

namespace Game.Level
{
    public abstract class Level
    {
        public LevelDefinition LevelDefinition { get; set; }
        public RailNetwork RailNetwork { get; set; }
        public LevelScript LevelScript { get; set; }
        public List<Train.Train> Trains { get; set; }
        /// <summary>
        /// Holds trains whose references are still in text form; ResolveTrainRefs converts them and
        /// then empties this list.
        /// </summary>
        public List<TextRefTrain> TextRefsTrains { get; set; }
        
        public InventoryState Inventory { get; set; }
        public AvailableResearchState ResearchState { get; set; }
        public RushHourConfiguration RushHourConfiguration { get; set; }
        public SemaphoreContent SemaphoreContent { get; set; }

        public byte[] Hash { get; set; }

        public void RunLevelScript()
        {
            LevelScript.Run(this);
        }

        public static Level EmptyLevel(int rows, int columns)
        {
            // Guid.NewGuid gives each new empty level its own identifier.
            return new DefaultLevel(new LevelDefinition(
                Deps.LocalizationController.NewLevelName, Guid.NewGuid().ToString(), null,
                0, true, false, true, true, true, false)
                {
                    Storage = Storage.Community
                })
                {
                    RailNetwork = LevelStorage.Codec.EmptyRailNetwork(rows, columns),
                    Trains = new List<Train.Train>(),
                    TextRefsTrains = new List<TextRefTrain>(),
                    Inventory = new InventoryState(),
                    ResearchState = new AvailableResearchState(null),
                    RushHourConfiguration = new RushHourConfiguration(),
                    SemaphoreContent = new SemaphoreContent(null)
                };
        }

        /// <summary>
        /// When there are text refs, Trains is replaced outright by the resolved list rather than
        /// merged with it; with no text refs, Trains is left untouched. The list is cleared either
        /// way, so a second call keeps the trains. For example, three text refs become three
        /// trains, and TextRefsTrains ends up empty.
        /// </summary>
        public void ResolveTrainRefs()
        {
            if (TextRefsTrains.Count > 0)
                Trains = TextRefsTrains.Select(textRefTrain => textRefTrain.ResolveRefs()).ToList();
            TextRefsTrains.Clear();
        }
    }
}
