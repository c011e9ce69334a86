/*
 * Defines a task whose goal is met once a given train is neither heading towards a given point nor
 * backing away from it. The private constructor, which Create and Load both call, subscribes to
 * every train-passed-point event, and each event reruns the same check; OnDestroy removes the
 * subscription. On activation the check also runs at once, and the start narration plays only if
 * the check does not fulfil the goal. Create sets the description with the train and adds an
 * on-board detail subtask followed by a reverse subtask.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Game.Train;
using UnityEngine;
using Utils;
using static Game.Tasks.SubTasks.SubTask;

namespace Game.Tasks
{
    public class ReverseTrainTask : Task
    {
        [Serializable]
        public class ReverseTrainTaskState : SavedTaskState
        {
            /// <summary>
            /// The train and the point are saved as references, and Load casts the restored node
            /// straight to Point, which throws if the node is of another type.
            /// </summary>
            private readonly Train.Train.SavedTrainReference train;
            private readonly SavedNodeReference headTo;
            private ReverseTrainTaskState() {}
            public ReverseTrainTaskState(ReverseTrainTask item) : base(item)
            {
                train = new Train.Train.SavedTrainReference(item.train);
                headTo = new SavedNodeNameReference(item.headTo);
            }
            public override Task Load()
            {
                var item = new ReverseTrainTask(train.Load(), (Point)headTo.GetNode(), uuid);
                LoadBase(item);
                return item;
            }
        }
        
        private readonly Train.Train train;
        private readonly Point headTo;

        private ReverseTrainTask(Train.Train train, Point headTo, string uuid = null) : base(uuid)
        {
            this.train = train;
            this.headTo = headTo;
            // Re-checks on every point a train passes, whatever the train is, until OnDestroy.
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainPassedPoint, CheckAlreadyDone);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainPassedPoint, CheckAlreadyDone);
        }

        public static ReverseTrainTask Create(Train.Train train, Point headTo, Station destination)
        {
            var task = new ReverseTrainTask(train, headTo);
            CachedLocalizedString descriptionText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_reverse_train_text");
            task.SetDescription(descriptionText, train);
            task.AddSubTask(new OpenOnBoardTrainDetailSubTask(train));
            task.AddSubTask(new ReverseTrainSubTask(train, headTo, destination));

            return task;
        }
        
        public override void OnActivate()
        {
            base.OnActivate();
            // If the train is already reversed, the goal is fulfilled here and the start narration
            // is skipped.
            if (CheckAlreadyDone())
            {
                return;
            }
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("reverse_start").Immediately());
        }

        /// <summary>
        /// Adapter that lets the event call the check; the event arguments are ignored.
        /// </summary>
        private void CheckAlreadyDone(object[] arg0)
        {
            CheckAlreadyDone();
        }

        /// <summary>
        /// Returns true only when this call fulfils the goal. For example, a train heading towards
        /// headTo returns false, while one heading elsewhere and not backing from headTo fulfils
        /// the goal and returns true.
        /// </summary>
        private bool CheckAlreadyDone()
        {
            // Events that arrive while the task is not active are ignored and change nothing.
            if (!Active)
            {
                return false;
            }
            
            if (train.HeadsTowards == headTo)
            {
                return false;
            }

            if (train.BacksFrom == headTo)
            {
                return false;
            }

            OnPrincipalGoalFulfilled();
            return true;
        }

        public override SavedTaskState GetSavedState()
        {
            return new ReverseTrainTaskState(this);
        }
    }
}
