/*
 * Runs the tutorial chapter in which the player handles the first waiting train. On activation it
 * releases every semaphore from manual allocation and queues four tasks for that one train in
 * order: accept it and wait for its arrival, route it to the next platform, reverse it at the
 * return point, and route it to the final platform. The last of these is kept in lastTask. While
 * active, it listens for task, narration and train-passed-point events to change music intensity
 * and time speed and to play a note at one switch, and OnDestroy removes those same three
 * subscriptions. The nested state class saves the node references and the train so that Load can
 * rebuild the chapter.
 */
using Game.Achievements;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Game.Train;
using System;
using System.Linq;
using static Game.Tasks.SubTasks.SubTask;

namespace Game.Story.Tutorial
{
    public class FirstTrainChapter : Chapter
    {
        /// <summary>
        /// Platform that the first routing leg sends the train to; the save state stores it through
        /// its Connection node.
        /// </summary>
        private readonly Platform nextDestination;
        private readonly Point returnPoint;
        private readonly Platform finalDestination;
        /// <summary>
        /// First entry of the spawn controller's waiting trains, chosen in OnActivate; it stays
        /// null after loading when no train reference was saved.
        /// </summary>
        private Train.Train waitingTrain;

        public override bool ShouldActivate => true;

        public FirstTrainChapter(Platform nextDestination, Point returnPoint, Platform finalDestination)
        {
            this.nextDestination = nextDestination;
            this.returnPoint = returnPoint;
            this.finalDestination = finalDestination;
        }

        /// <summary>
        /// The subscriptions made here are the ones OnDestroy removes, so any new subscription
        /// needs a matching removal there.
        /// </summary>
        protected override void AfterActivationOrLoadAsActive()
        {
            Ctx.Deps.GameControllers.TimeController.TimeNormal();
            Ctx.Deps.MusicController.SetIntensityOverride(0.5f);
            Ctx.Deps.EventManager.TaskFulfilled += TaskFulfilled;
            Ctx.Deps.EventManager.NarrationStopped += NarrationIntroStopped;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainPassedPoint, OnTrainReachedSwitch);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.TaskFulfilled -= TaskFulfilled;
            Ctx.Deps.EventManager.NarrationStopped -= NarrationIntroStopped;
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainPassedPoint, OnTrainReachedSwitch);
        }

        /// <summary>
        /// Music intensity follows task progress: accepting the train sets it to 3, a finished
        /// manual routing drops it to 1, and a completed reversal sets it back to 3. The first two
        /// cases also reset time to normal speed. ManualRoutingTask is added twice, so both routing
        /// legs set intensity to 1.
        /// </summary>
        private void TaskFulfilled(Tasks.Task task)
        {
            // The handler stays subscribed until OnDestroy, so this check makes it ignore events
            // whenever the chapter is not active.
            if (!active) return;

            if (task is Tasks.AcceptTrainTask)
            {
                Ctx.Deps.GameControllers.TimeController.TimeNormal();
                Ctx.Deps.MusicController.SetIntensityOverride(3);
            }
            if (task is Tasks.ManualRoutingTask)
            {
                Ctx.Deps.GameControllers.TimeController.TimeNormal();
                Ctx.Deps.MusicController.SetIntensityOverride(1);
            }
            if (task is Tasks.ReverseTrainTask)
            {
                Ctx.Deps.MusicController.SetIntensityOverride(3);
            }
        }

        /// <summary>
        /// Only the end of the waiting_departure_task_end voiceover matters here; it raises
        /// intensity to 5.
        /// </summary>
        private void NarrationIntroStopped(Narration narration)
        {
            if (narration.Voiceover == "waiting_departure_task_end")
            {
                Ctx.Deps.MusicController.SetIntensityOverride(5);
            }
        }

        /// <summary>
        /// args carries the train at index 0 and the passed node at index 1. The as casts give null
        /// for any other type, and the method then returns early.
        /// </summary>
        private void OnTrainReachedSwitch(object[] args)
        {
            Train.Train train = args[0] as Train.Train;
            Switch switchNode = args[1] as Switch;

            Switch contractVerificationSW33 = (Switch)Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:33:32");

            if (train == null || switchNode == null) return;

            // The note plays only when this particular switch is passed and the train has at most
            // one actual visit recorded, so passes made after more stops stay silent.
            if (switchNode.Equals(contractVerificationSW33) && train.ActualVisits.Count <= 1)
            {
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("route_occupied_note").Immediately());
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();

            Ctx.Deps.GameControllers.DetailPanel.Overview();

            // All four tasks below are built around this same train.
            waitingTrain = Ctx.Deps.GameControllers.TrainSpawnController.WaitingTrains.FirstOrDefault();

            // Every semaphore is released from manual routing allocation before the tasks begin.
            foreach (Semaphore semaphore in Ctx.Deps.NodeRepository.GetSemaphores())
            {
                Ctx.Deps.GameControllers.ManualRoutingController.DeallocateSemaphore(semaphore);
            }

            Ctx.Deps.GameControllers.TasksController.AddTask(
                new Tasks.AcceptTrainTask(waitingTrain).
                AddSubTask(new WaitForArrivalSubTask(waitingTrain, waitingTrain.FirstScheduled.Platform, "waiting_task1", false)).
                SubTaskIconPosition(2, TaskIconPlacement.Below));

            // ScheduledVisits[0] is the departure for this leg and ScheduledVisits[1] is used for
            // the last leg, so the train's schedule must hold at least two visits.
            Ctx.Deps.GameControllers.TasksController.AddTask(
                Tasks.ManualRoutingTask.Create(waitingTrain, nextDestination, "route1")
                .AddSubTask(new WaitForDepartureSubTask(waitingTrain, waitingTrain.ScheduledVisits[0], "waiting_departure_task"))
                .AddSubTask(new WaitForArrivalSubTask(waitingTrain, nextDestination, "waiting_task2", false))
                .SubTaskIconPosition(1, TaskIconPlacement.Below)
                .SubTaskIconPosition(31, 32, TaskIconPlacement.Below)
                );

            Ctx.Deps.GameControllers.TasksController.AddTask(Tasks.ReverseTrainTask.Create(waitingTrain, returnPoint, finalDestination.Station));

            // Only the final routing task is stored in lastTask.
            lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(
                Tasks.ManualRoutingTask.Create(waitingTrain,this.finalDestination, "route2")
                .AddSubTask(new WaitForDepartureSubTask(waitingTrain, waitingTrain.ScheduledVisits[1], "waiting_departure_task"))
                .AddSubTask(new WaitForArrivalSubTask(waitingTrain, finalDestination, "waiting_task3", false))
                .SubTaskIconPosition(45, 34, TaskIconPlacement.Below)
                );
        }

        /// <summary>
        /// On skip, the first waiting train is removed from WaitingToSpawn. Nothing is removed when
        /// no train is waiting.
        /// </summary>
        public override void OnSkip()
        {
            base.OnSkip();

            Train.Train train = Ctx.Deps.GameControllers.TrainSpawnController.WaitingTrains.FirstOrDefault();
            if (train != null) Ctx.Deps.GameControllers.TrainSpawnController.WaitingToSpawn.Remove(train);
        }

        public override void OnFinish()
        {
            base.OnFinish();
            Ctx.Deps.MusicController.SetIntensityOverride(3);
        }

        public override SavedChapterState GetSavedState()
        {
            return new FirstTrainChapterState(this);
        }

        [Serializable]
        public class FirstTrainChapterState : SavedChapterState
        {
            private readonly Railroad.SavedNodeReference nextDestination;
            private readonly Railroad.SavedNodeReference returnPoint;
            private readonly Railroad.SavedNodeReference finalDestination;
            private readonly Train.Train.SavedTrainReference trainReference;

            private FirstTrainChapterState() { }

            /// <summary>
            /// Both platforms are stored by their Connection node and the return point by itself;
            /// the train reference is written only when a train was picked.
            /// </summary>
            public FirstTrainChapterState(FirstTrainChapter item) : base(item)
            {
                nextDestination = new SavedNodeNameReference(item.nextDestination.Connection);
                returnPoint = new SavedNodeNameReference(item.returnPoint);
                finalDestination = new SavedNodeNameReference(item.finalDestination.Connection);
                if (item.waitingTrain != null) trainReference = new Train.Train.SavedTrainReference(item.waitingTrain);
            }

            public override Chapter Load()
            {
                // The nodes are cast back to Platform and Point, so the stored nodes must still
                // have those types. trainReference?.Load leaves waitingTrain null when nothing was
                // saved.
                FirstTrainChapter item = new FirstTrainChapter((Platform)nextDestination.GetNode(), (Point)returnPoint.GetNode(), (Platform)finalDestination.GetNode());
                item.waitingTrain = trainReference?.Load();
                LoadBase(item);
                return item;
            }
        }
    }
}
