/*
 * Slides a panel holding a random-generator seed field out while the pointer is over the panel or
 * over the play button, or while the field has focus, and slides it back when none of these holds.
 * Pointer callbacks and a per-update focus poll each set one flag and then call RefreshVisibility.
 * RefreshVisibility acts only when the combined result changes, and then drives one reusable
 * DOTween sequence forward or backward. On each change the seed text is lowercased and checked
 * with StringUtils.StringToSeed; rejected text is replaced by the last accepted value and the
 * field's background flashes red. In editor mode the field is filled from the level's start
 * settings on the first show only.
 */
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using Game.Context;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Elements
{
    public class MapStartSettingsPanel : Game.Controller.AbstractUiView, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// True while the seed field has keyboard focus. DetectEditingChange keeps it in step, and
        /// it counts as a reason to keep the panel pulled out.
        /// </summary>
        public bool editing { get; private set; }
        public TMP_InputField RandomGeneratorSeed;
        /// <summary>
        /// Horizontal distance, in anchored units, that the panel travels when pulled out; the sign
        /// sets the direction.
        /// </summary>
        public int           PullOutMovement;

        private Color     erroneousTextFieldBackground;
        private Sequence  randomGeneratorSeedErrorSequence;
        private Sequence  pullSequence;
        private Level.LevelDefinition levelToStart;
        private bool                  mouseOverPlayButton;
        private bool                  mouseOverPanel;
        private bool                  isVisible;
        /// <summary>
        /// Text of the last seed that passed StringToSeed, restored when a later edit fails; null
        /// after the field is emptied.
        /// </summary>
        private string                lastValidValue;
        /// <summary>
        /// Set after the first OnShow, so the editor loads the stored seed only once and later
        /// shows keep whatever the user typed.
        /// </summary>
        private bool                  wasShown;

        protected  override void Awake()
        {
            base.Awake();
            erroneousTextFieldBackground = Ctx.Deps.Colors.UiRed;
            
            // Built once with auto-kill off so Restart can replay it; Ease.Flash with an overshoot
            // of 2 takes the background toward red and back to its original color within 0.2
            // seconds.
            randomGeneratorSeedErrorSequence = DOTween.Sequence()
                                                      .Join(RandomGeneratorSeed.image.DOColor(erroneousTextFieldBackground, 0.2f).SetEase(Ease.Flash, 2, 0))
                                                      .SetAutoKill(false)
                                                      .OnKill(() => randomGeneratorSeedErrorSequence = null);

            // Every typed character passes through OnValidateInputSeedField before it reaches the
            // text.
            RandomGeneratorSeed.onValidateInput = OnValidateInputSeedField;
        }

        private void OnDestroy()
        {
            // Both sequences have auto-kill off, so they stay alive until they are killed here.
            randomGeneratorSeedErrorSequence?.Kill();
            pullSequence?.Kill();
        }
        
        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            
            DetectEditingChange();
        }
        
        private void DetectEditingChange()
        {
            // Focus is polled on each UI update, and RefreshVisibility only runs when focus flips.
            bool isFocused = RandomGeneratorSeed.isFocused;
            if (isFocused == editing)
                return;

            editing = isFocused;
            RefreshVisibility();
        }

        /// <summary>
        /// Only RushHour scoring uses this panel; the parameter shadows the field of the same name,
        /// which is left untouched.
        /// </summary>
        public bool IsRelevant(Level.LevelDefinition levelToStart)
        {
            return levelToStart.ScoringModel == Level.ScoringModel.RushHour;
        }
        
        public void OnRandomGeneratorSeedChanged()
        {
            // An empty field is allowed and clears the remembered value, so a later invalid entry
            // restores an empty field.
            if (string.IsNullOrEmpty(RandomGeneratorSeed.text))
            {
                lastValidValue = null;
                return;
            }

            // The text is lowercased before validation, so the check and the stored value both see
            // lowercase text; for example "AB" becomes "ab". SetTextWithoutNotify keeps these
            // rewrites from re-entering this handler.
            RandomGeneratorSeed.SetTextWithoutNotify(RandomGeneratorSeed.text.ToLower());
            if (!StringUtils.StringToSeed(RandomGeneratorSeed.text, out _))
            {
                RandomGeneratorSeed.SetTextWithoutNotify(lastValidValue);

                // A flash already in progress is not restarted, so several quick rejections give a
                // single flash.
                if (randomGeneratorSeedErrorSequence.IsPlaying())
                    return;

                randomGeneratorSeedErrorSequence.Restart();
            }
            else
            {
                lastValidValue = RandomGeneratorSeed.text;
            }
        }

        private char OnValidateInputSeedField(string text, int charIndex, char addedChar)
        {
            // Typing a character at index 6 restarts the flash unless one is playing; the
            // character itself is still accepted unchanged.
            if (charIndex == 6 && !randomGeneratorSeedErrorSequence.IsPlaying())
                randomGeneratorSeedErrorSequence.Restart();

            return addedChar;
        }

        protected override void OnShow()
        {
            base.OnShow();

            // The null-conditional chain leaves the field empty when there is no level controller
            // or no start settings.
            if (Deps.CurrentMode == GameMode.Editor && !wasShown)
            {
                RandomGeneratorSeed.SetTextWithoutNotify(Deps.LevelController?.StartSettings?.RandomGeneratorSeed);
            }

            wasShown = true;
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            mouseOverPanel = true;
            RefreshVisibility();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            mouseOverPanel = false;
            RefreshVisibility();
        }
        
        public void OnPlayMouseEntered()
        {
            mouseOverPlayButton = true;
            RefreshVisibility();
        }

        public void OnPlayMouseExited()
        {
            mouseOverPlayButton = false;
            RefreshVisibility();
        }

        private void RefreshVisibility()
        {
            // The panel stays out while any of the three conditions holds. Example: leaving the
            // panel while the field is focused keeps draw true, so nothing moves.
            bool draw = mouseOverPanel || mouseOverPlayButton || editing;
            
            if (isVisible == draw)
                return;

            // Show is only called on the way out; sliding back leaves the view shown and only
            // reverses the tween.
            if (draw && !IsShown())
                Show();
            
            Animate(draw ? 1 : -1);

            isVisible = draw;
        }
        
        private void Animate(int direction)
        {
            EnsureSequence();
            switch (direction)
            {
                case -1:
                    // Reverses a forward run midway, or plays backward from the current position
                    // when idle; a run already going backward is left alone.
                    if (pullSequence.IsPlaying() && !pullSequence.isBackwards || !pullSequence.IsPlaying())
                        pullSequence.PlayBackwards();
                    break;
                case 1:
                    // Turns a backward run around from where it is, and when idle restarts from
                    // the start position; a run already going forward keeps going.
                    if (pullSequence.IsPlaying() && pullSequence.isBackwards)
                        pullSequence.PlayForward();
                    else if (!pullSequence.IsPlaying())
                        pullSequence.Restart();
                    break;
            }
        }

        private void EnsureSequence()
        {
            if (pullSequence != null)
                return;
            

            // The start position is captured on first use only, and the sequence is reused, so
            // later moves of the panel do not change its endpoints. Example: x = 100 with
            // PullOutMovement = -200 tweens between 100 and -100.
            var p = RectTransform.anchoredPosition;
            
            pullSequence = DOTween.Sequence()
                    .Join(RectTransform.DOAnchorPosX(p.x + PullOutMovement, 0.5f))
                    .SetAutoKill(false)
                    .OnKill(() => pullSequence = null);
        }
    }
}
