/*
 * Teaches switching and signalling through a chain of tasks driven by two counters. Activation
 * plays the tools_introduction narration. When that narration stops, switch and signal
 * introduction tasks and a first SignalGoRedTask are added. Later narration endings and task
 * completions then add the next LearnRoutingTask, SignalGoRedTask or
 * PracticeRouteIndependentlyTask. TaskFulfilled picks each step from the task type plus the
 * counter values, and the save state stores both counters so a loaded game resumes in the middle
 * of the sequence. Clicks on switches and manual semaphores play hint narrations, and the final
 * SignalGoRedTask is stored as lastTask.
 */
using Game.Achievements;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks;
using System;
using UnityEngine.Events;

namespace Game.Story.Tutorial
{
    public class RoutingChapter : Chapter
    {
        /// <summary>
        /// Tracks the SignalGoRedTask stage, not a count of tasks. It rises when such a task is
        /// added and also once after the first one completes, so the checks for 1, 2 and 3 in
        /// TaskFulfilled stand for stages.
        /// </summary>
        private int numOfTimesSignalGoRedTaskPlayed = 0;
        private int numOfTimesLearnRoutingTaskPlayed = 0;

        public override bool ShouldActivate => true;

        public RoutingChapter() { }

        /// <summary>
        /// Used only by the save state to restore both counters.
        /// </summary>
        private RoutingChapter(int numOfTimesSignalGoRedTaskPlayed, int numOfTimesLearnRoutingTaskPlayed)
        {
            this.numOfTimesSignalGoRedTaskPlayed = numOfTimesSignalGoRedTaskPlayed;
            this.numOfTimesLearnRoutingTaskPlayed = numOfTimesLearnRoutingTaskPlayed;
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            // Intensity starts at 1 here, and each completed task then raises it in TaskFulfilled.
            Ctx.Deps.MusicController.SetIntensityOverride(1);

            Ctx.Deps.EventManager.TaskFulfilled += TaskFulfilled;
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.NodeClicked, NodeClicked);
        }

        public override void OnFinish()
        {
            base.OnFinish();

            Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryPlatformSignaller);

        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.TaskFulfilled -= TaskFulfilled;
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeClicked, NodeClicked);
        }

        /// <summary>
        /// arg0[0] is the clicked node and arg0[1] its state. A switch clicked while Allocated
        /// plays switch_locked_note. For a manual semaphore that is not acting, time is reset to
        /// normal and signal_not_clickable_note plays. An acting manual semaphore plays
        /// wrong_signal_clicked only when it is named Node:Semaphore:42:37.
        /// </summary>
        private void NodeClicked(object[] arg0)
        {
            object node = arg0[0];
            if (node is Switch)
            {
                if (arg0[1] is Node.State state && state == Node.State.Allocated)
                {
                    Ctx.Deps.NarrationController.PlayIfSilence(new NarrationDefinition("switch_locked_note"));
                }
            }
            else if (node is Semaphore semaphore && semaphore.Type == Semaphore.SemaphoreType.Manual)
            {
                if (!semaphore.IsActing)
                {
                    Ctx.Deps.GameControllers.TimeController.TimeNormal();
                    Ctx.Deps.NarrationController.PlayIfSilence(new NarrationDefinition("signal_not_clickable_note"));
                }
                else if (semaphore.Name == "Node:Semaphore:42:37")
                {
                    Ctx.Deps.NarrationController.PlayIfSilence(new NarrationDefinition("wrong_signal_clicked"));
                }
            }
        }

        /// <summary>
        /// Narration endings add tasks. The end of tools_introduction sets the signal counter to 1,
        /// learn_routing_1 sets the routing counter to 1, and learn_routing_2 raises the signal
        /// counter to its third stage.
        /// </summary>
        private void OnNarrationStopped(Narrations.Narration narration)
        {
            if (narration.Voiceover.Equals("tools_introduction"))
            {
                Ctx.Deps.GameControllers.TasksController.AddTask(SwitchIntroductionTask.Create());
                Ctx.Deps.GameControllers.TasksController.AddTask(SignalIntroductionTask.Create());

                numOfTimesSignalGoRedTaskPlayed++;
                Semaphore semaphore = (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:31:33");
                Ctx.Deps.GameControllers.TasksController.AddTask(SignalGoRedTask.Create(semaphore, Tasks.SubTasks.SubTask.TaskIconPlacement.Above));
            }
            else if (narration.Voiceover.Equals("learn_routing_1"))
            {
                Switch switchSwitch = (Switch)Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:33:32");
                Switch switchSwitch2 = (Switch)Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:45:34");
                Semaphore semaphore = (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:31:32");

                numOfTimesLearnRoutingTaskPlayed++;
                Ctx.Deps.GameControllers.TasksController.AddTask(
                    LearnRoutingTask.Create(switchSwitch, switchSwitch2, semaphore, "practice_route1_switch", "practice_route1_signal", "task_learn_routing1", Tasks.SubTasks.SubTask.TaskIconPlacement.Below));
            }
            else if (narration.Voiceover.Equals("learn_routing_2"))
            {
                numOfTimesSignalGoRedTaskPlayed++;
                Semaphore semaphore = (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:31:32");
                Ctx.Deps.GameControllers.TasksController.AddTask(SignalGoRedTask.Create(semaphore, Tasks.SubTasks.SubTask.TaskIconPlacement.Below));
            }
        }

        /// <summary>
        /// Each completion adds 0.75 to the current intensity, capped at 5, so from 1 it goes 1.75,
        /// 2.5, 3.25, 4.0, 4.75 and then 5. The branches are checked in order and only the first
        /// match runs. On the usual path, the first SignalGoRedTask completes at stage 1, which
        /// moves the counter to 2 and plays learn_routing_1. LearnRoutingTask then completes at
        /// routing count 1 and plays learn_routing_2. The next SignalGoRedTask completes at stage 3
        /// and adds the practice task, whose completion moves the counter to 4 and adds the final
        /// task.
        /// </summary>
        private void TaskFulfilled(Tasks.Task task)
        {
            Ctx.Deps.GameControllers.TimeController.TimeNormal();

            float newIntensity = Ctx.Deps.MusicController.Intensity + 0.75f;
            Ctx.Deps.MusicController.SetIntensityOverride(newIntensity > 5 ? 5 : newIntensity);

            if (task is SignalGoRedTask && numOfTimesSignalGoRedTaskPlayed == 1)
            {
                numOfTimesSignalGoRedTaskPlayed++;
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("learn_routing_1").Immediately());
            }
            else if (task is SignalGoRedTask && numOfTimesSignalGoRedTaskPlayed == 2)
            {
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("practice_route2_switch_start").Immediately());
            }
            else if (task is LearnRoutingTask && numOfTimesLearnRoutingTaskPlayed == 1)
            {
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("learn_routing_2").Immediately());
            }
            else if (task is LearnRoutingTask && numOfTimesLearnRoutingTaskPlayed == 2)
            {
                numOfTimesSignalGoRedTaskPlayed++;
                Semaphore semaphore = (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:47:34");

                Ctx.Deps.GameControllers.TasksController.AddTask(
                    SignalGoRedTask.Create(semaphore, Tasks.SubTasks.SubTask.TaskIconPlacement.Below));
            }
            else if (task is SignalGoRedTask && numOfTimesSignalGoRedTaskPlayed == 3)
            {
                Switch switchSw45 = (Switch)Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:45:34");
                Semaphore semaphoreA = (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:47:34");
                Semaphore semaphoreB = (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:42:37");

                Ctx.Deps.GameControllers.TasksController.AddTask(
                    PracticeRouteIndependentlyTask.Create(switchSw45, semaphoreA, semaphoreB));
            }
            else if (task is PracticeRouteIndependentlyTask)
            {
                numOfTimesSignalGoRedTaskPlayed++;
                Semaphore semaphore = (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:47:34");
                // Counter value 4 matches no branch, so completing this last SignalGoRedTask only
                // changes time and intensity.
                lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(SignalGoRedTask.Create(semaphore, Tasks.SubTasks.SubTask.TaskIconPlacement.Below));
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // The overlay fades out and the detail panel hides before the intro narration starts.
            // That narration's end, handled in OnNarrationStopped, adds the first tasks.
            Ctx.Deps.OverlayController.FadeOut(0.5f);
            Ctx.Deps.GameControllers.DetailPanel.Hide();
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("tools_introduction").Immediately());
            Ctx.Deps.GameControllers.TimeController.TimeNormal();
        }

        [Serializable]
        public class RoutingChapterState : SavedChapterState
        {
            private readonly int numOfTimesSignalGoRedTaskPlayed;
            private readonly int numOfTimesLearnRoutingTaskPlayed;

            private RoutingChapterState() { }

            public RoutingChapterState(RoutingChapter item) : base(item)
            {
                this.numOfTimesSignalGoRedTaskPlayed = item.numOfTimesSignalGoRedTaskPlayed;
                this.numOfTimesLearnRoutingTaskPlayed = item.numOfTimesLearnRoutingTaskPlayed;
            }

            public override Chapter Load()
            {
                // The private constructor carries both counters into the new chapter before the
                // base state is restored.
                RoutingChapter chapter = new RoutingChapter(numOfTimesSignalGoRedTaskPlayed, numOfTimesLearnRoutingTaskPlayed);
                LoadBase(chapter);
                return chapter;
            }
        }

        public override SavedChapterState GetSavedState()
        {
            return new RoutingChapterState(this);
        }
    }
}
