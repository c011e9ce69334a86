/*
 * Guides the player to buy the automatic-accept upgrade. Activation plays
 * "auto_accept_upgrade_hint" after a delay of 3, and when that narration stops, a task is added
 * that needs the primary research points of the AutomationAutoAccept item. Fulfilling the unlock
 * task adds an explain task for the "Dejvice" station and stores it in lastTask. Time is set to
 * TimeZero on activation or load, and set back to normal on any fulfilled task and in OnFinish.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Tasks;

namespace Game.Story.Tutorial
{
	/**
	 * Player must gain enough research points and then purchase automatic accepting upgrade and
	 * he finds out he is making too many wrong contracts
	 */
	public class AutoAcceptTrainsUpgradeChapter : Chapter
	{
		public override bool ShouldActivate => true;

		protected override void AfterActivationOrLoadAsActive()
		{
			Ctx.Deps.EventManager.TaskFulfilled += TaskFulfilled;
			Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
			Ctx.Deps.GameControllers.TimeController.TimeZero();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			Ctx.Deps.EventManager.TaskFulfilled -= TaskFulfilled;
			Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
		}

		private void OnNarrationStopped(Narration narration)
		{
			switch (narration.Voiceover)
			{
				case "auto_accept_upgrade_hint":
					Ctx.Deps.GameControllers.TasksController.AddTask(
						UnlockAutoAcceptTrainsUpgradeTask.Create(
							Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.AutomationAutoAccept).PrimaryPointsNeeded));
					break;
			}
		}

		private void TaskFulfilled(Task task)
		{
			// Normal time returns for any fulfilled task, not only the unlock task.
			Ctx.Deps.GameControllers.TimeController.TimeNormal();
			switch (task)
			{
				case UnlockAutoAcceptTrainsUpgradeTask _:
					Railroad.Station station = Ctx.Deps.StationRepository.GetStationByName("Dejvice");
					lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(AutoAcceptTrainsUpgradeExplainTask.Create(station));
					break;
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();

			Ctx.Deps.OverlayController.FadeOut(0.5f); // needed for switching chapters in development
			Ctx.Deps.GameControllers.DetailPanel.Hide();
			
			Ctx.Deps.NarrationController.Play(new NarrationDefinition("auto_accept_upgrade_hint").WithDelay(3f));
		}

		public override void OnFinish()
		{
			base.OnFinish();
			Ctx.Deps.GameControllers.TimeController.TimeNormal();
		}

		#region Saving/Loading

		public override SavedChapterState GetSavedState()
		{
			return new AutoAcceptTrainsUpgradeChapterState(this);
		}
		
		[Serializable]
		public class AutoAcceptTrainsUpgradeChapterState : SavedChapterState
		{
			/// <summary>
			/// The state has no fields of its own; everything it restores comes from the base
			/// state.
			/// </summary>
			private AutoAcceptTrainsUpgradeChapterState() { }
			public AutoAcceptTrainsUpgradeChapterState(AutoAcceptTrainsUpgradeChapter item) : base(item)
			{
				
			}
			
			public override Chapter Load()
			{
				AutoAcceptTrainsUpgradeChapter item = new AutoAcceptTrainsUpgradeChapter();
				LoadBase(item);
				return item;
			}
		}

		#endregion
	}
}
