/*
 * Draws a coach-yard entry point, animates it in when it is built and out when it is cleared, and
 * flags the yard's balance. Awake records the flag element's starting colour and makes this object
 * the Colorable that the blinker drives. Update polls the yard's balance every frame and changes
 * the flag and blinker only when the value differs from the last one applied. InitCoachYardEntry
 * and Clear both finish any running tween before starting their own, and Clear calls the base
 * Clear only after its exit tween completes.
 */
using System;
using System.Linq;
using DG.Tweening;
using Game.Context;
using Game.Hud;
using Game.Railroad;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Track = Game.Railroad.Track;

namespace Game.Board
{
    public class BoardCoachYardEntry : BoardConnectionEntry<CoachYardEntry>, IBoardConnectionBoundToStation, Colorable
    {
        public Blinker Blinker;
        public SpriteRenderer ImbalancedFlag;
        public Graphic ImbalancedFlagBlinkingElement;
        public Tooltip Tooltip;

        private Color bgDefaultColor;
        /// <summary>
        /// Last balance applied to the flag. It starts as BALANCED, so the first change away from
        /// it updates the visuals.
        /// </summary>
        private Balance balance;
        /// <summary>
        /// The running tween, set back to null on completion, so Complete is called only on a tween
        /// that is still active.
        /// </summary>
        private Sequence activeAnimation;
        public ParticleSystem BuildParticles;
        public BoxCollider2D Collider;

        public IConnectionBoundToStation ConnectionBoundToStation => CoachYardEntry.CoachYard;

        public CoachYardEntry CoachYardEntry
        {
            get => ConnectionEntry;
            set => ConnectionEntry = value;
        }

        public Color DefaultColor => bgDefaultColor;

        public Color CurrentColor
        {
            get => ImbalancedFlagBlinkingElement.color;
            set => ImbalancedFlagBlinkingElement.color = value;
        }

        public Color AlternativeColor => ImbalancedFlag.color;

        protected override void Awake()
        {
            base.Awake();
            // Captured before the blinker starts changing this element's colour, so DefaultColor
            // keeps the original.
            bgDefaultColor = ImbalancedFlagBlinkingElement.color;
            Blinker.Colorable = this;
            balance = Balance.BALANCED;
            Blinker.EnsureNotBlinking();
        }

        public void InitCoachYardEntry(Vector2 point)
        {
            InitConnectionEntry(point);
            // Completing jumps an earlier tween to its end so its callbacks run, instead of
            // leaving it half done while a new one moves the same transform.
            activeAnimation?.Complete();
            // The target y and scale are read while the sequence is built, so they are the resting
            // values. The entry jumps 50 up at double size, eases back over 0.1 s, then plays
            // particles with a bounce punch.
            activeAnimation = DOTween.Sequence()
                .Join(transform.DOLocalMoveY(transform.localPosition.y + 50f, 0))
                .Join(transform.DOScale(transform.localScale * 2, 0))
                .Append(
                    transform.DOScale(transform.localScale, 0.1f).SetEase(Ease.OutCubic))
                .Join(transform.DOLocalMoveY(transform.localPosition.y, 0.1f).SetEase(Ease.OutCubic))
                .AppendCallback(BuildParticles.Play)
                .Join(transform.DOPunchScale(transform.localScale * 0.2f, 0.2f, 2).SetEase(Ease.OutBounce))
                .OnComplete(() => { activeAnimation = null; })
                .Play();
        }

        void Update()
        {
            Balance newBalance = CoachYardEntry.CoachYard.Balance;
            // Without a change the flag and blinker are left alone; a critical state would
            // otherwise restart the blinker every frame.
            if (newBalance == balance)
            {
                return;
            }

            balance = newBalance;

            switch (balance)
            {
                case Balance.BALANCED:
                    ImbalancedFlag.gameObject.SetActive(false);
                    Blinker.EnsureNotBlinking();
                    break;

                case Balance.IMBALANCED:
                    ImbalancedFlag.gameObject.SetActive(true);
                    Blinker.EnsureNotBlinking();
                    break;

                case Balance.CRITICALLY_IMBALANCED:
                    ImbalancedFlag.gameObject.SetActive(true);
                    Blinker.EnsureBlinking();
                    break;

                default:
                    // Any Balance value not handled above throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void Clear()
        {
            // The collider is disabled first so the entry cannot be clicked during the exit
            // animation.
            Collider.enabled = false;
            BuildParticles.Play();
            activeAnimation?.Complete();
            // Punches, then grows to double size and rises 50 over 0.1 s after a 0.1 s delay, and
            // only then clears.
            activeAnimation = DOTween.Sequence()
                .Join(transform.DOPunchScale(transform.localScale * 0.2f, 0.2f, 2).SetEase(Ease.OutBounce))
                .Join(transform.DOScale(transform.localScale * 2.0f, 0.1f).SetEase(Ease.OutCubic).SetDelay(0.1f))
                .Join(
                    transform.DOLocalMoveY(transform.localPosition.y + 50f, 0.1f)
                        .SetEase(Ease.OutCubic))
                .OnComplete(() =>
                {
                    activeAnimation = null;
                    // The base Clear is deferred so the animation plays on the live object.
                    base.Clear();
                })
                .Play();
        }
    }
}
