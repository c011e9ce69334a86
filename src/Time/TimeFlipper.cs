/*
 * Drives six digit flippers that display hours, minutes and seconds, and animates them from the
 * time on show to a target. InitTimeFlipper sets every digit at once. FlipToTime is a coroutine:
 * it first brings the clock to a custom start, or to an unfinished earlier target, using single
 * flips, then animates to the new target and waits. FlipClockToTarget starts each digit's flip
 * task, optionally after random delays, and waits for all of them. shownTime and targetTime differ
 * only while an animation runs or after one was cut short.
 */
using Utils;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

namespace Game.Time
{
    public class TimeFlipper : MonoBehaviour
    {
        [Header("Clock digits")]
        public DigitFlipper HourTensDigit;
        public DigitFlipper HourSinglesDigit;
        public DigitFlipper MinuteTensDigit;
        public DigitFlipper MinuteSinglesDigit;
        public DigitFlipper SecondTensDigit;
        public DigitFlipper SecondSinglesDigit;

        /// <summary>
        /// InitTimeFlipper passes both values to every digit, and flipSequenceSpeed also sets the
        /// completion timeout in FlipClockToTarget.
        /// </summary>
        float flipSequenceSpeed = 0.15f;
        float singleFlipDurationMultiplier = 3f;

        System.TimeSpan shownTime;
        System.TimeSpan targetTime;

        public void InitTimeFlipper(System.TimeSpan startTime)
        {
            HourTensDigit.InitFlipper(MathUtils.GetDigit(startTime.Hours, 10), flipSequenceSpeed, singleFlipDurationMultiplier);
            HourSinglesDigit.InitFlipper(MathUtils.GetDigit(startTime.Hours, 1), flipSequenceSpeed, singleFlipDurationMultiplier);
            MinuteTensDigit.InitFlipper(MathUtils.GetDigit(startTime.Minutes, 10), flipSequenceSpeed, singleFlipDurationMultiplier);
            MinuteSinglesDigit.InitFlipper(MathUtils.GetDigit(startTime.Minutes, 1), flipSequenceSpeed, singleFlipDurationMultiplier);
            SecondTensDigit.InitFlipper(MathUtils.GetDigit(startTime.Seconds, 10), flipSequenceSpeed, singleFlipDurationMultiplier);
            SecondSinglesDigit.InitFlipper(MathUtils.GetDigit(startTime.Seconds, 1), flipSequenceSpeed, singleFlipDurationMultiplier);
            // Equal values mark that no animation is pending.
            shownTime = targetTime = startTime;
        }

        public IEnumerator FlipToTime(System.TimeSpan newTargetTime, bool randomStartTimes, DigitFlipper.DigitAnimationStyle animationStyle, System.TimeSpan? customStartTime = null)
        {
            // Awaits for end of previous animation by interrupting it first
            // This also intefrrupts animation to new targetTime, so that starts animation for instantenous time
            
            if(customStartTime.HasValue)
            {
                // A custom start takes the place of the recovery step below: the clock
                // single-flips to it and then counts it as shown.
                Task singleFlip = FlipClockToTarget(customStartTime.Value, DigitFlipper.DigitAnimationStyle.SingleFlip);
                yield return new WaitUntil(() => { return singleFlip.IsCompleted; });
                shownTime = customStartTime.Value;
            }
            else if (shownTime != targetTime)
            {
                // The target differs from the shown time when an earlier run stopped before
                // finishing. Coroutines started on this component are stopped, and the clock
                // single-flips to that target so the next animation begins from a known time.
                StopAllCoroutines();
                Task singleFlip = FlipClockToTarget(targetTime, DigitFlipper.DigitAnimationStyle.SingleFlip);
                yield return new WaitUntil(() => { return singleFlip.IsCompleted; });
                shownTime = targetTime;
            }
            
            // The target is stored before animating, so an interruption shows up as a mismatch on
            // the next call.
            targetTime = newTargetTime;

            // If zero time change, ignore
            if (targetTime == shownTime)
                yield break;

            Task flipClockToTarget = FlipClockToTarget(targetTime, animationStyle, randomStartTimes);
            yield return new WaitUntil(() => { return flipClockToTarget.IsCompleted; });
            shownTime = targetTime;
        }

        async Task FlipClockToTarget(System.TimeSpan targetTime, DigitFlipper.DigitAnimationStyle digitAnimationStyle, bool randomStartTimes = false)
        {
            Task flipHourTens, flipHourSingles, flipMinuteTens, flipMinuteSingles, flipSecondTens, flipSecondSingles;
            if (randomStartTimes)
            {
                // With random starts, each of the six digits waits 0 to 0.5 seconds before its
                // flip begins, up to 3 seconds in all, so the digits start at staggered moments.
                await new WaitForSeconds(Random.Range(0f, 0.5f));
            }
            flipHourTens = HourTensDigit.FlipToDigit(MathUtils.GetDigit(targetTime.Hours, 10), digitAnimationStyle);
            if (randomStartTimes)
            {
                await new WaitForSeconds(Random.Range(0f, 0.5f));
            }
            flipHourSingles = HourSinglesDigit.FlipToDigit(MathUtils.GetDigit(targetTime.Hours, 1), digitAnimationStyle);
            if (randomStartTimes)
            {
                await new WaitForSeconds(Random.Range(0f, 0.5f));
            }
            flipMinuteTens = MinuteTensDigit.FlipToDigit(MathUtils.GetDigit(targetTime.Minutes, 10), digitAnimationStyle);
            if (randomStartTimes)
            {
                await new WaitForSeconds(Random.Range(0f, 0.5f));
            }
            flipMinuteSingles = MinuteSinglesDigit.FlipToDigit(MathUtils.GetDigit(targetTime.Minutes, 1), digitAnimationStyle);
            if (randomStartTimes)
            {
                await new WaitForSeconds(Random.Range(0f, 0.5f));
            }
            flipSecondTens = SecondTensDigit.FlipToDigit(MathUtils.GetDigit(targetTime.Seconds, 10), digitAnimationStyle);
            if (randomStartTimes)
            {
                await new WaitForSeconds(Random.Range(0f, 0.5f));
            }
            flipSecondSingles = SecondSinglesDigit.FlipToDigit(MathUtils.GetDigit(targetTime.Seconds, 1), digitAnimationStyle);
            
            if (flipMinuteTens.IsFaulted)
                Debug.LogException(flipMinuteTens.Exception);

            // Waits until all six tasks complete or the limit of 0.15 × 10 × 1.2 = 1.8 passes, so
            // one digit that never finishes cannot hold the caller indefinitely.
            await (IEnumerator)new WaitUntilWithTimeout(
                () => flipHourTens.IsCompleted && flipHourSingles.IsCompleted && flipMinuteTens.IsCompleted && flipMinuteSingles.IsCompleted && flipSecondTens.IsCompleted && flipSecondSingles.IsCompleted,
                flipSequenceSpeed * 10f * 1.2f);
        }
    }
}
