/*
 * Runs a tutorial step about autoblocks. When its timer trigger fires, it refuses activation if
 * any autoblock in the node repository is already active. Otherwise it plays an intro narration.
 * While active, time is stopped, the camera focuses on the autoblock at grid cell 29, 41, and
 * events move the step on: the end of the intro adds an UnlockAutoblocksTask, and fulfilling that
 * task adds a BuyAutoblocksTask created with 4000. Finishing restores normal time. Destruction
 * unsubscribes the handlers and registers FeelFreeToExpendNoteChapter.
 */
using System;
using System.Linq;
using FMODUnity;
using Game.Context;
using Game.Level;
using Game.Narrations;
using Game.Railroad;
using Game.Story.Triggers;
using Game.Story.Tutorial.EventBasedChapters;
using Game.Tasks;
using MessagePack;
using UnityEngine.Events;

namespace Game.Story.Tutorial
{
	public class UnlockAutoblocksChapter : TriggerBasedChapter<object>
	{
		#region TriggerBasedChapter Getters

		protected override bool DelayedActivationAllowed => false;

		#endregion

		#region Constructor

		public UnlockAutoblocksChapter(Timer timer = null)
		{
			// A null timer goes to TimerTrigger as it is; the saved state's Load uses this
			// constructor without a timer.
			SetTrigger(new TimerTrigger(timer));
		}

		#endregion

		#region StoryElement

		protected override void AfterActivationOrLoadAsActive()
		{
			base.AfterActivationOrLoadAsActive();
			// Handlers are attached on activation and on loading as active. OnDestroy detaches the
			// same three.
			Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
			Ctx.Deps.EventManager.NarrationStarted += OnNarrationStarted;
			Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;

			// position to benediktino autoblock

			Ctx.Deps.CameraController.FocusToBounds(
				Ctx.Deps.GameGrid.GetGridCell(29, 41).GetBoardAutoBlock().GetBounds(),
				false, true, true);

			// Time stays stopped until OnFinish calls TimeNormal.
			Ctx.Deps.GameControllers.TimeController.TimeZero();

		}

		#endregion

		#region TriggerBasedChapter Trigger Methods

		protected override bool OnTrigger(object context)
		{
			// This method only ever sets CanNotBeActivated to true. Once any autoblock has been
			// seen active, this and every later call here return false.
			if (Ctx.Deps.NodeRepository.GetAutoBlocks().Any(autoblock => autoblock.Active))
			{
				CanNotBeActivated = true;
			}

			return !CanNotBeActivated;
		}

		#endregion

		#region StoryElement Register Activation etc.

		public override void OnActivate()
		{
			base.OnActivate();

			Ctx.Deps.NarrationController.Play(new NarrationDefinition("unlock_autoblocks_intro").Immediately());
			// The trigger is cleared once the intro has started.
			trigger.Clear();
		}

		public override void OnFinish()
		{
			base.OnFinish();
			Ctx.Deps.GameControllers.TimeController.TimeNormal();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
			Ctx.Deps.EventManager.NarrationStarted -= OnNarrationStarted;
			Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;

			// The follow-up chapter is registered in OnDestroy, so it is added whenever this
			// chapter is destroyed.
			Ctx.Deps.StoryController.RegisterChapter(new FeelFreeToExpendNoteChapter());
		}

		#endregion

		#region EventManager Handlers

		private void OnTaskFulfilled(Tasks.Task task)
		{
			// create next chapter trigger

			if (task is UnlockAutoblocksTask)
			{
				// lastTask now refers to the buy task instead of the unlock task.
				lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(BuyAutoblocksTask.Create(4000));
			}

		}

		private void OnNarrationStarted(Narration narration)
		{
			// position camera to defined Autoblock

			if (narration.Voiceover == "buy_autoblock_start")
			{
				// Repeats the focus from activation on the same cell, 29, 41, when
				// buy_autoblock_start begins.
				Ctx.Deps.CameraController.FocusToBounds(
					Ctx.Deps.GameGrid.GetGridCell(29, 41).GetBoardAutoBlock().GetBounds(),
					false, true, true);
			}

		}

		private void OnNarrationStopped(Narration narration)
		{
			// add a task

			if (narration.Voiceover == "unlock_autoblocks_intro")
			{
				Ctx.Deps.GameControllers.TasksController.AddTask(UnlockAutoblocksTask.Create());
			}

		}

		#endregion

		#region Saving and Loading a Map

		public override SavedChapterState GetSavedState()
		{
			return new UnlockAutoblocksChapterState(this);
		}

		[Serializable]
		[MessagePackObject(true)]
		public class UnlockAutoblocksChapterState : TriggerBasedChapterState
		{
			#region Constructor

			private UnlockAutoblocksChapterState()
			{
			} // for MessagePack Deserialization

			public UnlockAutoblocksChapterState(UnlockAutoblocksChapter item) : base(item)
			{
				trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
			}

			#endregion

			public override Chapter Load()
			{
				// Builds the chapter with a null timer, then LoadBase restores the base chapter
				// state.
				var chapter = new UnlockAutoblocksChapter();
				LoadBase(chapter);

				return chapter;
			}
		}

		#endregion
	}
}
