/*
 * Runs the introductory waves of chaos sequence between two stations as an event-driven chain of
 * tasks. OnRegister plays one of two intros, chosen by the continuation flag, and tweens music
 * intensity to 5. Activation then stops time, subscribes to task, narration and train-spawn
 * events, and sets intensity to 0. The end of the waves of chaos intro resumes time and adds a
 * ConnectStationsTask, and fulfilling that task adds an AcceptTrainWocTask. The first train spawn
 * leads to failure, to finishing without tasks, or to a UseAutoSignalWocTask stored in lastTask.
 */
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks;
using Game.Train;
using Game.Context;
using Game.Contract;
using UnityEngine.Events;

namespace Game.Story.Tutorial.WavesOfChaosChapters
{
    
    public class WavesOfChaosChapter : Chapter
    {
        public override bool ShouldActivate => true;
        
        private readonly Station fromStation;
        private readonly Station toStation;

        /// <summary>
        /// Set only once the intro narration ends; a train spawning before that fails the chapter.
        /// </summary>
        private bool wasTasksStarted;
        private bool chapterWasFailed;
        private bool wasAcceptTrainTaskStarted;
        /// <summary>
        /// Set when a train spawns, after the accept-train task began, onto a connection where no
        /// semaphore endpoint has exactly two connections. OnFinish then plays the accept-train
        /// failure narration instead of the general one.
        /// </summary>
        private bool failedBecauseOfWrongPlatform;
        
        TweenerCore<float, float, FloatOptions> musicIntensityTween;

        /// <summary>
        /// Ends the chapter without judging it: IsFinished turns true and OnFinish skips both
        /// failure narrations. It is set when the rush hour intro ends or when a train spawns on a
        /// connection without an auto semaphore.
        /// </summary>
        private bool hasToFinishWithoutTasks;
        
        public WavesOfChaosChapter(Station fromStation, Station toStation)
        {
            this.fromStation = fromStation;
            this.toStation = toStation;
        }
        
        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();

            //waves of chaos
            Ctx.Deps.EventManager.TaskFulfilled += TaskFulfilled;
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;

            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainSpawned, OnTrainSpawned);
            
            // Time stays stopped and constrained while the intro plays; OnNarrationStopped
            // releases both when the waves of chaos intro ends.
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = (int)Game.Context.TimeControllerConstraints.PREPARATION_TO_SHIFT;
            Ctx.Deps.GameControllers.TimeController.Stopped = true;

            Ctx.Deps.MusicController.SetIntensityOverride(0);
        }

        public override void OnFinish()
        {
            base.OnFinish();

            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;

            if(hasToFinishWithoutTasks)
                return;

            if (failedBecauseOfWrongPlatform)
            {
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("accept_train_failed_woc").Immediately());
                return;
            }

            // The chapter fails when no auto-signal task was created, or when one exists but its
            // fulfil condition does not hold.
            if (lastTask == null || (lastTask != null && !lastTask.CheckFulfillCondition()))
            {
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("tutorial_failed_woc").Immediately());
                chapterWasFailed = true;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.TaskFulfilled -= TaskFulfilled;
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainSpawned, OnTrainSpawned);
            Ctx.Deps.GameControllers.TimeController.Stopped = false;
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;

        }

        private void OnTrainSpawned(object[] args)
        {
            // Only one spawn is judged: after a failure, or once lastTask exists, later spawns are
            // ignored.
            if (chapterWasFailed || lastTask != null)
            {
                return;
            }

            Train.Train train = (Train.Train)args[0];
            var connection = (Connection)args[1];
            
            Ctx.Deps.MusicController.SetIntensityOverride(4);
            
            if(!wasTasksStarted) //conductor departed
            {
                chapterWasFailed = true;
                return;
            }

            // Fails when none of the connection's semaphore endpoints has exactly two connections.
            // All also returns true when the connection has no semaphore endpoints at all.
            if (connection.EndPoints.OfType<Semaphore>().All(endPoint => endPoint.Connections.Count != 2))
            {
                if (wasAcceptTrainTaskStarted)
                {
                    failedBecauseOfWrongPlatform = true;
                }
                chapterWasFailed = true;
                return;
            }
             
            var autoSemaphore = connection.EndPoints.OfType<Semaphore>().Where(semaphore => semaphore.Type == Semaphore.SemaphoreType.Auto).FirstOrDefault();
            if (autoSemaphore == null) //it means, that track has no auto-signals (conductor won't mark any on it)
            {
                hasToFinishWithoutTasks = true;
                return;
            }

            // lastTask both stops further spawn handling and is what OnFinish checks for success.
            lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(UseAutoSignalWocTask.Create(autoSemaphore));
        }

        private void OnNarrationStopped(Narration narration)
        {
            // After an early failure, the end of the intro is ignored, so the tasks never start.
            if (!chapterWasFailed && narration.Voiceover == "waves_of_chaos_intro")
            {
                Ctx.Deps.MusicController.SetIntensityOverride(1);
                
                wasTasksStarted = true;
                Ctx.Deps.GameControllers.TimeController.Stopped = false;
                Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
                Ctx.Deps.GameControllers.TasksController.AddTask(ConnectStationsTask.Create(fromStation, toStation));
            }
            else if(narration.Voiceover.Equals("rush_hour_story_intro"))
            {
                hasToFinishWithoutTasks = true;
            }
        }

        private void TaskFulfilled(Task task)
        {
            // Music intensity steps through the sequence: 0 on activation, 1 at the end of the
            // intro, 3 here, 4 on the judged train spawn and 5 when the auto-signal task is
            // fulfilled.
            if (task is ConnectStationsTask && !chapterWasFailed)
            {
                wasAcceptTrainTaskStarted = true;
                Ctx.Deps.GameControllers.TasksController.AddTask(AcceptTrainWocTask.Create(fromStation));
                Ctx.Deps.MusicController.SetIntensityOverride(3);
            } else if (task is UseAutoSignalWocTask)
            {
                Ctx.Deps.MusicController.SetIntensityOverride(5);
            }
        }

        public override bool IsFinished()
        {
            return base.IsFinished() || chapterWasFailed || hasToFinishWithoutTasks;
        }

        public override void OnRegister()
        {
            base.OnRegister();

            // The RushHourTrial continuation plays the rush hour intro, whose end only sets
            // hasToFinishWithoutTasks. Any other start plays the intro whose end begins the tasks.
            if (Ctx.Deps.LevelController.StartSettings.ContinuationFlag == "RushHourTrial")
            {
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("rush_hour_story_intro").Immediately());
            }
            else
            {
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("waves_of_chaos_intro").Immediately());
            }
            
            // DOTween moves intensity from its current value to 5 over 27 seconds, writing each
            // step through SetIntensityOverride.
            musicIntensityTween = DOTween.To(() => Ctx.Deps.MusicController.Intensity,
                value => Ctx.Deps.MusicController.SetIntensityOverride(value), 5f, 27f).Play();
        }

        public override SavedChapterState GetSavedState()
        {
            return new WavesOfChaosChapterState(this);
        }

        [System.Serializable]
        public class WavesOfChaosChapterState : SavedChapterState
        {
            private readonly SavedStationReference fromStation;
            private readonly SavedStationReference toStation;

            private bool wasTasksStarted;
            private bool chapterWasSkipped;
            private bool wasAcceptTrainTaskStarted;

            // For deserialization
            private WavesOfChaosChapterState() { }

            public WavesOfChaosChapterState(WavesOfChaosChapter item) : base(item)
            {
                fromStation = new SavedStationReference(item.fromStation);
                toStation = new SavedStationReference(item.toStation);
                wasTasksStarted = item.wasTasksStarted;
                // chapterWasFailed is saved under the name chapterWasSkipped.
                // failedBecauseOfWrongPlatform and hasToFinishWithoutTasks are not stored here, so
                // they start false after Load.
                chapterWasSkipped = item.chapterWasFailed;
                wasAcceptTrainTaskStarted = item.wasAcceptTrainTaskStarted;
            }

            public override Chapter Load()
            {
                var chapter = new WavesOfChaosChapter(fromStation.Load(), toStation.Load())
                {
                    wasTasksStarted = this.wasTasksStarted,
                    chapterWasFailed = this.chapterWasSkipped,
                    wasAcceptTrainTaskStarted = this.wasAcceptTrainTaskStarted
                };
                
                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
