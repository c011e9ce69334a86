/*
 * Pauses game time and shows a modal with a localized title and description, a highlighted level
 * and yes/no buttons wired to the caller's actions; Hide resumes time. Each Show builds a new
 * fade-in sequence for the title, level and button groups and restarts it after the base Show.
 * OnDestroy kills whatever sequence the field still holds.
 */
using System;
using DG.Tweening;
using Game.Context;
using Game.Hud.MainMenu;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Modals
{
    public class PlayMapModal : AbstractModal
    {
        public TextMeshProUGUI Title;
        public TextMeshProUGUI Description;

        public LevelListItemHighlight LevelListItemHighlight;
        
        public MultiTargetButton YesButton;
        public MultiTargetButton NoButton;
        
        public CanvasGroup TitleGroup;
        public CanvasGroup LevelGroup;
        public CanvasGroup ButtonsGroup;

        private Sequence showSequence;

        public void Show(CachedLocalizedString title, CachedLocalizedString description, string levelUuid, Action yesClickedAction, Action noClickedAction)
        {
            // Time stays paused until Hide resumes it.
            Ctx.Deps.GameControllers.TimeController.PauseTime();
            
            title.FillLocalizedString(s => Title.text = s);
            description.FillLocalizedString(s => Description.text = s);

            LevelListItemHighlight.Uuid = levelUuid;
            
            // Listeners from any earlier Show are cleared before the new actions are added.
            YesButton.onClick.RemoveAllListeners();
            NoButton.onClick.RemoveAllListeners();
            YesButton.onClick.AddListener(() => yesClickedAction.Invoke());
            NoButton.onClick.AddListener(() => noClickedAction.Invoke());

            // The groups start fully transparent, so the sequence fades each one in from zero.
            TitleGroup.alpha = 0f;
            LevelGroup.alpha = 0f;
            ButtonsGroup.alpha = 0f;

            // Joined tweens start together, so only the delays set the order: level at 0.2 s,
            // buttons at 0.4 s, title at 1 s, each fading over 1 s. With auto-kill off, the
            // sequence survives to be restarted, and OnKill clears the field.
            showSequence = DOTween.Sequence()
                .Join(TitleGroup.DOFade(1, 1f).SetDelay(1f))
                .Join(LevelGroup.DOFade(1, 1f).SetDelay(0.2f))
                .Join(ButtonsGroup.DOFade(1, 1f).SetDelay(0.4f))
                .SetAutoKill(false)
                .OnKill(() => showSequence = null);
            
            base.Show();
            
            showSequence.Restart();
        }

        private void OnDestroy()
        {
            showSequence?.Kill();
        }

        public override void Hide()
        {
            Ctx.Deps.GameControllers.TimeController.ResumeTime();
            
            base.Hide();
        }
    }
}
