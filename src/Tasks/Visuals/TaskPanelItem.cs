/*
 * List item in the task panel that shows one task's description and its sub-task panel, and plays
 * a completion sound with a shaking icon when the task becomes fulfilled. It also offers two skip
 * paths. One is an inline yes/no confirmation that clears narration and tasks and finishes the
 * chapter. The other is a modal dialog that skips the level's tutorial, which on endless levels
 * may also create a first contract.
 */
using System;
using DG.Tweening;
using FMODUnity;
using Game.Context;
using Game.Hud;
using Game.Hud.LeftPanel;
using Game.Level;
using Game.Time;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Tasks.Visuals
{
    public class TaskPanelItem : AbstractListPanelItem<Task>
    {
        public SubTaskPanel Panel;
        public TextMeshProUGUI Description;
        public GameObject Icon;
        public StudioEventEmitter CompleteSound;
        public GameObject SkipTaskButton;
        public GameObject yesNoButtons;

        public CachedLocalizedString LsSkipTutorialTitle;
        public CachedLocalizedString LsSkipTutorialText;
        public CachedLocalizedString LsYes;
        public CachedLocalizedString LsNo;

        /// <summary>
        /// Whether the completion effect already played for the current item; only SetItem resets
        /// it.
        /// </summary>
        private bool wasFinished;
        private bool isFinished;

        /// <summary>
        /// Resetting wasFinished lets a reused item play the completion effect again for its new
        /// task.
        /// </summary>
        public override void SetItem(Task item, bool even)
        {
            base.SetItem(item, even);
            Panel.Task = item;
            Description.text = item.Description;
            Icon.SetActive(false);
            Panel.gameObject.SetActive(true);
            wasFinished = false;
            SkipTaskButton.SetActive(item.SkipAble);
            yesNoButtons.SetActive(false);
        }

        protected override void OnUiUpdate()
        {
            if (Item == null) return;
            isFinished = Item.Fulfilled;
            // Fires only on the false-to-true transition; wasFinished is never set back to false
            // here, so a task that leaves Fulfilled and returns does not replay the effect.
            if (isFinished && !wasFinished)
            {
                CompleteSound.Play();
                Icon.SetActive(true);
                Icon.transform.DOShakeScale( 0.3f,1f,10, 90f).Play();
                wasFinished = isFinished;
            }
        }

        public void SkipTutorialClicked()
        {
            ModalDialogUiController.CreateStatic()
                .WithTitle(LsSkipTutorialTitle)
                .WithText(LsSkipTutorialText)
                .WithButton(LsYes, () => SkipLevelTutorial())
                .WithButton(LsNo, null).Show();
        }

        public void SkipTaskClicked()
        {
            SkipTaskButton.SetActive(false);
            yesNoButtons.SetActive(true);
        }

        public void YesClicked()
        {
            Ctx.Deps.NarrationController.Clear();
            Ctx.Deps.GameControllers.TasksController.Clear();
            Ctx.Deps.StoryController.FinishChapter();
        }

        public void NoClicked()
        {
            yesNoButtons.SetActive(false);
            SkipTaskButton.SetActive(true);
        }

        private void SkipLevelTutorial()
        {
            // Rush-hour levels do not skip the tutorial directly; they switch to the inline yes/no
            // confirmation instead.
            if (Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                SkipTaskClicked();
                return;
            }
            Ctx.Deps.StoryController.FinishChapter();
            Ctx.Deps.StoryController.Clear();
            Ctx.Deps.NarrationController.Clear();
            Ctx.Deps.GameControllers.TasksController.Clear();
            // Non-endless levels stop after clearing; endless ones also drop the research
            // unlocking constraint.
            if (!Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Endless) return;
            Ctx.Deps.ResearchController.UnlockingConstraint = null;
            // A starter contract is created only when the level has no contracts yet. Its time
            // comes from TimeController.CeilToNextMinute, called with the current time and a
            // 10-second span.
            if (Ctx.Deps.GameControllers.ContractController.Contracts.Count != 0) return;
            TimeSpan time = TimeController.CeilToNextMinute(Ctx.Deps.GameControllers.TimeController.CurrentTime, TimeSpan.FromSeconds(10));
            Train.Train train = TrainLibray.DejviceBubnyDejvice("Com101", time);
            Ctx.Deps.GameControllers.ContractController.CreateAcceptedContractFromSchedule(train, Contract.TrainType.COMMUTER, Contract.ReuseMode.ARRIVE_EXIT, 101, true, TimeSpan.FromHours(1), 1, null, 4000, 400, 100, 1, 0, Contract.ContractType.OneOff);
        }
    }
}
