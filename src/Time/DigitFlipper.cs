/*
 * Animates one on-screen digit turning to a new value with DOTween, either in a single flip or by
 * stepping through each digit in between. InitFlipper sets the timing and the starting digit.
 * FlipToDigit picks the style and awaits AnimateToDigit sequences one after another. The running
 * sequence is kept in a field that later requests and OnDestroy act on.
 */
using System.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using Utils;
#nullable enable
namespace Game.Time
{
    public class DigitFlipper : MonoBehaviour
    {
        public RectTransform DigitRect;
        public TextMeshProUGUI DigitText;
        private float flipSequenceSpeed = 0.15f;
        private float singleFlipDurationMultiplier = 2;

        private Sequence? flipSequence;
        private int shownDigit;

        public void InitFlipper(int startDigit, float flipSequenceSpeed, float singleFlipDurationMultiplier)
        {
            this.flipSequenceSpeed = flipSequenceSpeed;
            this.singleFlipDurationMultiplier = singleFlipDurationMultiplier;
            shownDigit = startDigit;
            DigitText.text = shownDigit.ToString();
            DigitRect.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
        }

        public async Task FlipToDigit(int targetDigit, DigitAnimationStyle animationStyle)
        {
            if (targetDigit == shownDigit)
            {
                return;
            }

            // Finishing an in-flight sequence runs its callbacks, so its digit is applied to
            // shownDigit and the text before the next flip starts from there.
            flipSequence?.Complete(true);
            switch (animationStyle)
            {
                case DigitAnimationStyle.SingleFlip:
                    await AnimateToDigit(targetDigit, singleFlipDurationMultiplier);
                    break;
                default:
                {
                    var direction = animationStyle == DigitAnimationStyle.EnumerateUp ? 1 : -1;
                    // Steps one digit at a time in the chosen direction. Going up from 3 to 5
                    // animates 4 and then 5, each a full flip at multiplier 1.
                    for (var i = shownDigit; i.Mod(10) != targetDigit; i += direction)
                    {
                        var flipDigit = (i + direction).Mod(10);
                        await AnimateToDigit(flipDigit);
                    }

                    break;
                }
            }
        }

        private async Task AnimateToDigit(int targetDigit, float durationMultiplier = 1f)
        {
            // The rect turns edge-on at 90 degrees on X, the text swaps while hidden, then it
            // turns back. With speed 0.15 and multiplier 2, each half lasts 0.3 seconds.
            flipSequence = DOTween.Sequence();
            flipSequence.Append(
                    DigitRect
                        .DORotate(new Vector3(90, 0, 0), flipSequenceSpeed * durationMultiplier)
                        .SetEase(Ease.InSine)
                )
                .AppendCallback(() =>
                {
                    DigitText.text = targetDigit.ToString();
                    shownDigit = targetDigit;
                })
                .Append(
                    DigitRect
                        .DORotate(new Vector3(0, 0, 0), flipSequenceSpeed * durationMultiplier)
                        .SetEase(Ease.OutSine)
                );

            flipSequence.AppendCallback(() => { flipSequence = null; });
            // The local keeps a handle for the await even after the final callback or a later call
            // replaces the field.
            var seq = flipSequence;
            await seq.AsyncWaitForCompletion();
        }

        public enum DigitAnimationStyle
        {
            SingleFlip,
            EnumerateDown,
            EnumerateUp,
        }

        private void OnDestroy()
        {
            flipSequence?.Kill();
        }
    }
}
