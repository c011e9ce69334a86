/*
 * Runs the tutorial step where the player gets a first commuter contract and then drives its trial
 * train. Activation builds an OFFERED contract and adds an accept task. When that task is
 * fulfilled, the chapter either plays a decline narration or adds a trial-train task for the
 * contract's prototype; the decline narration's end creates a new ACCEPTED contract and another
 * accept task. Train events are matched by the prototype's reporting number and its node position,
 * and trigger hint narrations; a disposed trial train marks the trial as failed. Event
 * subscriptions are made in AfterActivationOrLoadAsActive and removed in OnDestroy, while
 * OnRegister changes contract controller settings that OnDestroy restores.
 */
using System;
using System.Linq;
using Game.Contract;
using Game.Context;
using Game.Level;
using Game.Narrations;
using Game.Tasks;
using Game.Train;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace Game.Story.Tutorial
{
	/**
	 * Player accepts first contracts
	 */
	public class AcceptContractsChapter : Chapter
	{
		public override bool ShouldActivate => true;

		private bool trialTrainFailed;
		/// <summary>
		/// Set on activation, replaced after a decline, or restored from a save.
		/// OnTrainReachedSwitch and OnTrainStopped return early while it is still null.
		/// </summary>
		private Contract.Contract contractToAccept;

		public AcceptContractsChapter() { }

		/// <summary>
		/// Used only by the saved-state loader, which passes the contract it resolved from the
		/// saved reference.
		/// </summary>
		private AcceptContractsChapter(Contract.Contract contractToAccept)
		{
			this.contractToAccept = contractToAccept;
		}

		/// <summary>
		/// Runs both on activation and when an active chapter is loaded, so the subscriptions
		/// survive a save and load. Time is set to TimeZero here and returned to TimeNormal in
		/// TaskFulfilled and OnFinish.
		/// </summary>
		protected override void AfterActivationOrLoadAsActive()
		{
			Ctx.Deps.EventManager.TaskFulfilled += TaskFulfilled;
			Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainPassedPoint, OnTrainReachedSwitch);
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainStopped, OnTrainStopped);
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainDisposed, OnTrainDisposed);
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainScheduleFinished, OnTrainScheduleFinished);
			Ctx.Deps.GameControllers.TimeController.TimeZero();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			Ctx.Deps.MusicController.ClearIntensityOverride();
			// Undoes the OnRegister settings, so contracts can be rejected and generated as usual
			// once the chapter is gone.
			Ctx.Deps.GameControllers.ContractController.ContractRejectionConstraint = null;
			Ctx.Deps.GameControllers.ContractController.GenerationEnabled = true;
			Ctx.Deps.EventManager.TaskFulfilled -= TaskFulfilled;
			Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainPassedPoint, OnTrainReachedSwitch);
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainStopped, OnTrainStopped);
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainDisposed, OnTrainDisposed);
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainScheduleFinished, OnTrainScheduleFinished);
			lastTask = null;
		}

		public override void OnRegister()
		{
			base.OnRegister();
			// While the chapter is registered, a contract counts as rejectable only if it is
			// neither ACCEPTED nor MANDATORY, and contract generation is switched off.
			Ctx.Deps.GameControllers.ContractController.ContractRejectionConstraint = contract =>
				contract.Status != ContractStatus.ACCEPTED && contract.Status != ContractStatus.MANDATORY;
			Ctx.Deps.GameControllers.ContractController.GenerationEnabled = false;
		}

		private void OnNarrationStopped(Narration narration)
		{
			switch (narration.Voiceover)
			{
				// Reached after TaskFulfilled plays this narration for a declined contract. A
				// fresh contract number is drawn, and the replacement is created with ACCEPTED
				// status rather than OFFERED. Its prototype is named "Com" plus that number, which
				// is the prefix the train handlers match on.
				case "contract_select_decline":
					int contractIndex = Ctx.Deps.GameControllers.ContractController.GenerateContractNumber().Value;
					Train.Train prototype = TrainLibray.DejviceBubnyDejvice("Com" + contractIndex, TimeSpan.Zero);
					contractToAccept = Ctx.Deps.GameControllers.ContractController.CreateContractFromSchedule(
						ContractStatus.ACCEPTED,
						prototype,
						TrainType.COMMUTER,
						ReuseMode.ARRIVE_EXIT,
						contractIndex,
						true, TimeSpan.FromHours(1), 3, null, 4000, 400, 100, 1, 0, null);
					Ctx.Deps.GameControllers.TasksController.AddTask(Tasks.AcceptContractTask.Create(contractToAccept));
					break;
			}
		}

		private void OnTrainReachedSwitch(object[] args)
		{
			Train.Train train = args[0] as Train.Train;
			Railroad.Switch onSwitch = args[1] as Railroad.Switch;
			Railroad.Switch targetSwitch = (Railroad.Switch)Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:33:32");
			// Ignores events that carry no train or switch, and any event that arrives before a
			// contract exists.
			if (train == null || onSwitch == null || contractToAccept == null)
				return;
			// The reporting number compared is "Com", then the contract number, then "0". For
			// example, a contract number of 999 gives "Com9990". The hint plays only when that
			// train is on the named switch and has at most one recorded visit.
			if (train.ReportingNumber.Equals("Com" + contractToAccept.ContractNumber + "0")
			    && onSwitch == targetSwitch && train.ActualVisits.Count <= 1)
			{
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("contracts_hint1", true));
			}
		}

		private void OnTrainStopped(object[] args)
		{
			if (contractToAccept == null) return;
			Train.Train train = args[0] as Train.Train;
			if (train != null)
			{
				// Uses the same train match as OnTrainReachedSwitch. The hint plays only if the
				// train stops while it occupies the named track node.
				if (train.ReportingNumber.Equals("Com" + contractToAccept.ContractNumber + "0")
				    && train.ActualVisits.Count <= 1
				    && train.OccupiedNodes.Contains(Ctx.Deps.NodeRepository.GetNodeByName("Node:Track:47,34-52,34:0")))
				{
					Ctx.Deps.NarrationController.Play(new NarrationDefinition("trial_train_hint", true));
				}
			}
		}

		private void TaskFulfilled(Task task)
		{
			// Normal time is restored for every fulfilled task, before the task type is checked.
			Ctx.Deps.GameControllers.TimeController.TimeNormal();
			switch (task)
			{
				case Tasks.AcceptContractTask _:
					if (!Ctx.Deps.GameControllers.ContractController.ActiveContracts.Contains(contractToAccept))
					{
						// we must have declined it
						Ctx.Deps.NarrationController.Play(new NarrationDefinition("contract_select_decline", true));
						return;
					}

					// Stored in lastTask, which OnDestroy clears.
					lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(RunTrailTrainTask.Create(contractToAccept.Prototype));
					break;
				case RunTrailTrainTask _:
					// Once OnTrainDisposed has set trialTrainFailed, the closing narration is not
					// played.
					if (trialTrainFailed)
						break;
					Ctx.Deps.NarrationController.Play(contractToAccept.IsRejectable
						? new NarrationDefinition("contract_accepted", true)
						: new NarrationDefinition("contract_declined", true));
					break;
			}
		}

		private void OnTrainScheduleFinished(object[] args)
		{
			if ((Train.Train)args[0] != contractToAccept.Prototype) // train accepted contract and it finished
				return;
			Ctx.Deps.NarrationController.Play(new NarrationDefinition("trial_train_end").Immediately());
		}

		private void OnTrainDisposed(object[] args)
		{
			Train.Train train = (Train.Train)args[0];
			if (train != contractToAccept.Prototype && train.LastVisited != train.LastScheduled) // non-trial train could be destroyed, or it succeeded
				return;
			// The failed flag is set and any current narration is stopped before the failure
			// narration plays. With at most one recorded visit the player hears
			// trial_train_failed; with more visits the player hears the wrong-station variant.
			trialTrainFailed = true;
			Ctx.Deps.NarrationController.StopPlaying();
			if (train.ActualVisits.Count <= 1)
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("trial_train_failed").Immediately());
			else
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("trial_train_wrong_station_failed").Immediately());
		}

		public override void OnActivate()
		{
			base.OnActivate();

			Ctx.Deps.OverlayController.FadeOut(0.5f); // needed for switching chapters in development
			Ctx.Deps.GameControllers.DetailPanel.Hide();

			// The first contract uses the fixed number 999, so its prototype is "Com999" with a
			// start time of TimeSpan.Zero.
			int contractIndex = 999;
			Train.Train prototype = TrainLibray.DejviceBubnyDejvice("Com" + contractIndex, TimeSpan.Zero);

			// Unlike the replacement in OnNarrationStopped, this contract starts OFFERED, so the
			// player has to accept or decline it through the AcceptContractTask added next.
			contractToAccept = Ctx.Deps.GameControllers.ContractController.CreateContractFromSchedule(
				ContractStatus.OFFERED,
				prototype,
				TrainType.COMMUTER,
				ReuseMode.ARRIVE_EXIT,
				contractIndex,
				true, TimeSpan.FromHours(1), 3, null, 4000, 400, 100, 1, 0, null);
			Ctx.Deps.GameControllers.TasksController.AddTask(Tasks.AcceptContractTask.Create(contractToAccept));
		}

		public override void OnFinish()
		{
			base.OnFinish();
			Ctx.Deps.GameControllers.TimeController.TimeNormal();
		}

		#region Saving/Loading

		public override SavedChapterState GetSavedState()
		{
			return new AcceptContractsChapterState(this);
		}

		[Serializable]
		public class AcceptContractsChapterState : SavedChapterState
		{
			/// <summary>
			/// Holds a reference to the contract, not the contract itself. trialTrainFailed is
			/// copied only when a contract exists, so without one it is saved as false.
			/// </summary>
			private Contract.Contract.SavedContractReference contract;
			private bool trialTrainFailed;

			private AcceptContractsChapterState() { }

			public AcceptContractsChapterState(AcceptContractsChapter item) : base(item)
			{
				if (item.contractToAccept != null)
				{
					contract = new Contract.Contract.SavedContractReference(item.contractToAccept);
					trialTrainFailed = item.trialTrainFailed;
				}
			}

			public override Chapter Load()
			{
				// With no saved contract, the chapter is rebuilt without one. Otherwise the
				// reference is resolved through the contract controller.
				AcceptContractsChapter item = contract == null
					? new AcceptContractsChapter()
					: new AcceptContractsChapter(contract.Load(Ctx.Deps.GameControllers.ContractController));

				item.trialTrainFailed = trialTrainFailed;
				LoadBase(item);
				return item;
			}
		}

		#endregion
	}
}
