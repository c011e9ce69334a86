/*
 * Moves a pooled UI label from where it is to a target point with a DOTween tween, showing the
 * amount as "+ N". The start sound and the caller's start callback fire only when the tween really
 * begins, after its delay. On arrival it plays the end sound, calls the completion callback and
 * returns itself to the pool, so callers can poll IsStarted and IsCompleted in between.
 */
using System;
using DG.Tweening;
using FMODUnity;
using Pool;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Score {
    public class FloatingText : PooledObject {
        public TextMeshProUGUI Icon;
        public TextMeshProUGUI Text;

        public StudioEventEmitter SoundStart;
        public StudioEventEmitter SoundEnd;

        public bool IsStarted { get; private set; }
        public bool IsCompleted { get; private set; }

        private Action onComplete;
        private Action onStart;

        /// <summary>
        /// Both callbacks are invoked without a null check, so they must be non-null. The flags are
        /// reset on every call because a pooled instance can be initialised again.
        /// </summary>
        public void Init(Vector3 target, float timeToReachTarget, int amountToAdd, float startDelay, int textSize, Action onStart,
            Action onComplete) {
            IsCompleted = false;
            IsStarted = false;
            Text.text = $"+ {amountToAdd}";
            Text.fontSize = textSize;
            this.onStart = onStart;
            this.onComplete = onComplete;
            var tween = DOTween.To(() => transform.position,
                    x => transform.position = x,
                    target,
                    timeToReachTarget).SetDelay(startDelay)
                .OnStart(AddAndStart)
                .SetEase(Ease.InOutSine)
                .OnComplete(AddAndDestroy);
            tween.Play();
        }

        public void Init(Vector3 target, float timeToReachTarget, int researchPointsToAdd, float startDelay, int textSize, Action onStart,
            Action onComplete, bool secondaryInsteadOfPrimaryPoints) {
            // Secondary points tint the icon red and primary points green; the main Init never
            // touches the icon colour.
            Icon.color = secondaryInsteadOfPrimaryPoints ? Context.Ctx.Deps.Colors.UiRed : Context.Ctx.Deps.Colors.UiGreen;
            Init(target, timeToReachTarget, researchPointsToAdd, startDelay, textSize, onStart, onComplete);
        }

        private void AddAndStart() {
            IsStarted = true;
            SoundStart.Play();
            onStart();
        }

        private void AddAndDestroy() {
            SoundEnd.Play();
            onComplete();
            // Set after the callback runs, so onComplete still sees IsCompleted as false;
            // returning to the pool comes last.
            IsCompleted = true;
            ReturnToPool();
        }
    }
}
