/*
 * Plays the tutorial from the main menu through its first campaign chapters, checking the
 * narration and illustrations heard, the task list rows and sub-task ticks, and that switch and
 * signal clicks move the task chain on up to a train's arrival. Narration starts and illustration
 * endings go into one ordered list. Between inputs the steps wait on the type of the displayed
 * task, so each input is sent only after the game shows the task it answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Game.Context;
using Game.Hud.MainMenu;
using Game.Level;
using Game.Railroad;
using Game.Story.Tutorial;
using Game.Tasks;
using Game.Tasks.SubTasks;
using Game.Tasks.Visuals;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class CampaignTests : GameTest
    {
        [Fact]
        public void TheTutorialStartsTheCampaignOnItsMapAndPlaysItsIllustrations()
        {
            // Set before Boot so every audio event of the run has a fixed length of one second.
            RuntimeManager.StandInEventLength = TimeSpan.FromSeconds(1);
            Boot();
            Object.FindObjectOfType<MainMenu>(true).StartTutorial();
            WaitForGame();
            var heard = new List<string>();
            Ctx.Deps.EventManager.NarrationStarted += n => heard.Add(n.Voiceover);
            Ctx.Deps.EventManager.IllustrationEnded += id => heard.Add("end:" + id);
            EngineLoop.Run(30);

            Assert.IsType<Campaign.CampaignScript>(Ctx.Deps.LevelController.CurrentLevel.LevelScript);
            Assert.NotNull(Ctx.Deps.StoryController.GetChapter<RegisterEventBasedChaptersChapter>());
            Assert.IsType<IntroductionChapter>(Ctx.Deps.StoryController.ActiveChapter);

            // Esc during the office intro: the pause menu holds the illustration until it closes.
            Escape();
            EngineLoop.Run(300);
            Assert.Empty(heard);
            Escape();
            Await<InterfaceIntroductionTask>();
            // Only hello1 and hello3 are expected, in that order; any other hello line heard fails
            // the comparison.
            Assert.Equal(new[] { "hello1", "hello3" }, heard.Where(n => n.StartsWith("hello")));
            Assert.Contains("end:OfficeIntroIllustrationTimeline", heard);

            // The task list shows the task and its sub-tasks; the campaign holds its first timetable map's chapter, so no skip.
            EngineLoop.Run(20);
            TaskPanelItem row = TaskRows().Single();
            Assert.Equal("task_interface_introduction_text", row.Description.text);
            Assert.Equal(new[] { "subtask_camera_move_desc", "subtask_camera_zoom_desc" }, SubTaskRows(row).Select(r => r.Description.text));
            Assert.False(row.SkipTaskButton.activeSelf);
            var camera = Ctx.Deps.InputActions.CameraControls;
            Perform(camera.CameraMove, new Vector2(1f, 0f));
            EngineLoop.Run(10);
            // After the camera move only the first sub-task's fulfilled icon shows, in row order:
            // move done, zoom not yet.
            Assert.Equal(new[] { true, false }, SubTaskRows(row).Select(r => r.FulfilledIcon.activeSelf));
            Perform(camera.CameraZoom, 1f);
            EngineLoop.RunUntil(() => Ctx.Deps.StoryController.ActiveChapter is RoutingChapter, 600);
            Assert.IsType<RoutingChapter>(Ctx.Deps.StoryController.ActiveChapter);

            Await<SwitchIntroductionTask>();
            // The task list refreshes on its frame of every 20, which earlier panels' counts decide.
            EngineLoop.RunUntil(() => Object.FindObjectsOfType<TaskBoardIcon>().Any(i => i.Task is SwitchIntroductionSubtask), 40);
            EngineLoop.Run(5);
            Vector3 tagged = Object.FindObjectsOfType<TaskBoardIcon>().Single(i => i.Task is SwitchIntroductionSubtask).transform.position;
            // The icon is expected 65 units above the centre of the switch's board bounds; both
            // sides are cast to Vector2, so z is ignored.
            Assert.Equal((Vector2)Node("Node:Switch:33:32").GetBoardNode().GetBounds().center + new Vector2(0f, 65f), (Vector2)tagged);
            // Turns the switch until one of its connected tracks is also a connection of semaphore
            // 31:33.
            SetSwitch("Node:Switch:33:32", sw => sw.Connected.Any(((Semaphore)Node("Node:Semaphore:31:33")).Connections.Contains));
            Await<SignalIntroductionTask>();
            ClickNode("Node:Semaphore:31:33");
            Await<SignalGoRedTask>();
            ClickNode("Node:Semaphore:31:33", Ctx.Deps.InputActions.GameControls.SecondaryAction);
            Await<LearnRoutingTask>();
            SetSwitch("Node:Switch:33:32", sw => sw.Connected.Contains(sw.Connections[0]) && sw.Connected.Contains(sw.Connections[2]));
            SetSwitch("Node:Switch:45:34", sw => sw.Connected.Contains(sw.Connections[0]) && sw.Connected.Contains(sw.Connections[2]));
            ClickNode("Node:Semaphore:31:32");
            Await<SignalGoRedTask>();
            ClickNode("Node:Semaphore:31:32", Ctx.Deps.InputActions.GameControls.SecondaryAction);
            Await<PracticeRouteIndependentlyTask>();
            SetSwitch("Node:Switch:45:34", sw => sw.Connected.Any(((Semaphore)Node("Node:Semaphore:42:37")).Connections.Contains));
            ClickNode("Node:Semaphore:47:34");
            Await<SignalGoRedTask>();
            ClickNode("Node:Semaphore:47:34", Ctx.Deps.InputActions.GameControls.SecondaryAction);

            var spawn = Ctx.Deps.GameControllers.TrainSpawnController;
            EngineLoop.RunUntil(() => heard.Contains("end:TrainArrivalIllustrationTimeline"), 1200);
            // The two coffee narrations must come before the train arrival illustration ends, in
            // this order.
            Assert.Equal(new[] { "coffee1", "coffee2", "end:TrainArrivalIllustrationTimeline" },
                heard.Where(n => n.StartsWith("coffee") || n.StartsWith("end:Train")));
            Assert.Single(Ctx.Deps.GameControllers.ContractController.Contracts);
            Assert.Single(spawn.WaitingTrains);
            // No exception may have been recorded by the engine loop during the whole run.
            Assert.Empty(EngineLoop.Exceptions);
        }

        private static Node Node(string name) => Ctx.Deps.NodeRepository.GetNodeByName(name);

        /// <summary>
        /// Waits up to 1200 for a displayed task of type T; the is check also accepts subclasses of
        /// T.
        /// </summary>
        private static void Await<T>() where T : Task =>
            EngineLoop.RunUntil(() => Ctx.Deps.GameControllers.TasksController.DisplayedTasks.Any(t => t is T), 1200);

        /// <summary>
        /// Defaults to the primary action; the press lands on the position of the node's board
        /// transform.
        /// </summary>
        private static void ClickNode(string name, InputAction action = null) =>
            Press(action ?? Ctx.Deps.InputActions.GameControls.PrimaryAction, Node(name).GetBoardNode().transform.position, 10);

        private static void SetSwitch(string name, Func<Switch, bool> set)
        {
            // The predicate is checked before each click, so a switch already set gets no click;
            // after the fourth click the loop ends without checking again, and nothing here fails
            // if the switch never matched.
            for (int i = 0; i < 4 && !set((Switch)Node(name)); i++)
            {
                ClickNode(name);
            }
        }
    }
}
