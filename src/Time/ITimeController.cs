/*
 * Declares the game clock: in-game CurrentTime split into cycles of CyclePeriod, real play time, a
 * speed multiplier and delta, and pause and stop flags. Speed presets are named for zero, normal,
 * 5, 15 and 25. TimeSpeedConstraint is a nullable int that can be set or cleared.
 */
using System;

namespace Game.Time
{
   public interface ITimeController {
      TimeSpan CurrentTime { get; }
      TimeSpan RealPlayTime { get; }
      int CurrentCycleOrdinal { get; }
      int TimeMultiplier { get; }
      float TimeDelta { get; }
      bool Paused { get; }
      bool Stopped { get; set; }
      TimeSpan CyclePeriod { get; }
      TimeSpan CurrentCycleStart { get; }
      /// <summary>
      /// ResetTime sets both the start time and the cycle period, while SetTime changes only the
      /// time.
      /// </summary>
      void ResetTime(TimeSpan initialTime, TimeSpan cyclePeriod);
      void ResetPlayTime();
      void SetTime(TimeSpan start);
      bool IsTimeRunning();
      int? TimeSpeedConstraint { get; set; }
      void ToggleTimeZero();
      void TimeZero();
      void TimeNormal();
      void Time5();
      void Time15();
      void Time25();
      void PauseTime();
      void ResumeTime();

      void Clear();
   }
}
