/*
 * Tracks whether the player has accepted a contract that visits one given station, by listening to
 * the event manager's ContractAccepted event from construction until a matching contract arrives.
 * The handler sets a flag and unsubscribes, and EvaluateState turns that flag into Done. The
 * nested serializable state stores the station reference and the flag, so Load can rebuild the
 * task and restore both before LoadBase runs.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Tasks.SubTasks
{
    public class FindContractSubTask : SubTask
    {
        private readonly Game.Railroad.Station station;
        /// <summary>
        /// Set only by OnContractAccepted or by Load, and nothing here sets it back to false.
        /// </summary>
        private bool contractWasAccepted;
        public override bool HasNarrationStart => true;
        public override bool HasNarrationEnd => true;
        public override string NarrationKey => "find_contract";
        protected override string LsKey => "subtask_find_contract";
        public override bool SuspendedByPreceding => true;

        public override IFocusable GameBoardAreaToTag => null;

        // We cannot use the contract window here as it shows up in the middle of the screen
        public override GameObject UiElementToTag => null;

        public FindContractSubTask(Game.Railroad.Station station)
        {
            this.station = station;
            SetDescription();
            SetActionToDo();
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.ContractAccepted, OnContractAccepted);
        }

        private void OnContractAccepted(object[] args)
        {
            // The event's first argument is cast straight to a contract, so the event must always
            // supply one in that slot.
            var accepted = (Game.Contract.Contract)args[0];
            // Matches when at least one of the contract prototype's next station visits targets
            // this station; the static Equals also copes with a null visit station.
            if (accepted.Prototype.NextStationVisits.Count(visit => Equals(visit.Station, station)) > 0)
            {
                contractWasAccepted = true;
                // Unsubscribing after the first match means later accepted contracts are no longer
                // inspected.
                Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.ContractAccepted, OnContractAccepted);
            }
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            return !contractWasAccepted ? SubTaskStatus.ToDo : SubTaskStatus.Done;
        }

        [Serializable]
        public class FindContractSubTaskState : SavedSubTaskState
        {
            private bool contractWasAccepted;
            private SavedStationReference station;

            private FindContractSubTaskState() { }

            public FindContractSubTaskState(FindContractSubTask item) : base(item)
            {
                station = new SavedStationReference(item.station);
                contractWasAccepted = item.contractWasAccepted;
            }

            public override SubTask Load()
            {
                // The object initializer runs after the constructor, so the restored flag
                // overwrites the default false.
                FindContractSubTask loaded = new FindContractSubTask(station?.Load())
                {
                    contractWasAccepted = contractWasAccepted
                };

                LoadBase(loaded);
                return loaded;
            }
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new FindContractSubTaskState(this);
        }
    }
}
