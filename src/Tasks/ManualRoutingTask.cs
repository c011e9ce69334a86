/*
 * Defines a task in which the player routes a given train by hand to a destination platform. The
 * description is filled with the train's reporting number and the platform's station name and
 * number. On activation the task looks for a path to the platform's connection, starting from a
 * signal at an end of the single track the train occupies. It then inserts one switch-setting
 * subtask for each switch on that path and one subtask that allocates the path's origin signal.
 * The saved state keeps the train, the destination's connection node and the narration key.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.Tasks
{
    public class ManualRoutingTask : Task
    {
        [Serializable]
        public class ManualRoutingTaskState : SavedTaskState
        {
            private readonly Train.Train.SavedTrainReference train;
            private readonly SavedNodeReference destination;
            private readonly string narrationKey;
            
            private ManualRoutingTaskState() {}
            
            public ManualRoutingTaskState(ManualRoutingTask item) : base(item)
            {
                this.train = new Train.Train.SavedTrainReference(item.train);
                destination = new SavedNodeNameReference(item.destination.Connection);
                narrationKey = item.narrationKey;
            }
            
            public override Task Load()
            {
                var task = new ManualRoutingTask(train.Load(), destination.GetNode() as Platform, narrationKey, uuid);
                LoadBase(task);
                return task;
            }
        }
        
        private readonly Train.Train train;
        private readonly Platform destination;
        private readonly string narrationKey;
        
        private ManualRoutingTask(Train.Train train, Platform destination, string narrationKey, string uuid = null) : base(uuid)
        {
            var descriptionText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_manual_routing_text");
            
            SetDescription(descriptionText, train.ReportingNumber, destination.Station.Name, destination.StationNumber);

            this.train = train;
            this.destination = destination;
            this.narrationKey = narrationKey;
        }

        public static ManualRoutingTask Create(Train.Train train, Platform destination, string narrationKey)
        {
            var task = new ManualRoutingTask(train, destination, narrationKey);
            
            return task;
        }
        
        public override void OnActivate()
        {
            // Zero tracks or two or more tracks end activation here, before any subtask is built
            // and before base.OnActivate runs.
            if (train.OccupiedNodes.OfType<Track>().Count() != 1)
            {
                return;
            }

            // Each signal at the ends of that track is tried in turn, and the first one that
            // yields a non-null path wins, for example the second end signal when the first has no
            // route.
            Path path = train.OccupiedNodes.OfType<Track>().Single().EndPoints.OfType<Semaphore>()
                .Select(semaphore => Ctx.Deps.GameControllers.Interlocking.GetPath(semaphore, destination.Connection, false, true))
                .FirstOrDefault(ObjectUtils.NotNull);

            if (path == null)
            {
                Debug.LogWarning("There's no route to the destination.");
                return;
            }

            // Subtasks are built only when the path starts at a manual signal.
            if (path.Origin.Type != Semaphore.SemaphoreType.Manual)
            {
                Debug.LogWarning("Signal is not manual for ManualRoutingTask");
                return;
            }
            
            var pathList = path.Route.ToList();

            // Skips the first and last route entries, so every switch examined has a neighbour on
            // each side; those two neighbours, cast to Connection, are the ends the switch must
            // join.
            for (var i = 1; i < pathList.Count - 1; i++)
            {
                if ((pathList[i] as Switch) is {} devijceSwitch)
                {
                    // Every insert in this method uses index 2, so with list-style insertion a
                    // later switch lands ahead of an earlier one, and the signal subtask added
                    // below ends up ahead of them all.
                    InsertSubTask(2, new SetSwitchSubTask(devijceSwitch, pathList[i - 1] as Connection, pathList[i + 1] as Connection, narrationKey + "_switch", true));
                    // Once a switch is found, an origin signal that is already allocated is
                    // released, so the allocate subtask still needs the player to act.
                    if (path.Origin.AllocationState == Node.State.Allocated)
                    {
                        Ctx.Deps.GameControllers.ManualRoutingController.DeallocateSemaphore(path.Origin);
                    }
                }
            }
            
            InsertSubTask(2, new SignalChangeStateSubTask(path.Origin, Node.State.Allocated, narrationKey + "_signal"));

            base.OnActivate();
        }
        
        public override SavedTaskState GetSavedState()
        {
            return new ManualRoutingTaskState(this);
        }
    }
}
