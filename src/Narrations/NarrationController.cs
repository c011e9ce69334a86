/*
 * Plays voiced narrations one at a time from a FIFO queue, pairing each with localized subtitles
 * and an optional time-speed limit. Play enqueues, Update starts the next queued item when nothing
 * plays and the pause screen is hidden, and StartPlaying runs a coroutine that waits the
 * narration's delay, starts the FMOD dialogue and loads its subtitles. The fmodPlaying flag is
 * cleared by StopPlaying or StopPlayingAsync, and PlayingFinished then resets the shared state and
 * raises the stopped event. SavedNarrationController snapshots the current and queued narrations
 * and re-enqueues them on load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Game.Hud.Notification;
using Game.Time;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace Game.Narrations
{
    public class NarrationController : Controller.AbstractController, INarrationController
    {
        private const string SubtitlesKey = "subtitles_";

        /// <summary>
        /// Matches lines of the form milliseconds:text, with group 1 the absolute offset and group
        /// 2 the text.
        /// </summary>
        private readonly Regex SubtitlesTiming = new Regex("([\\d]+):(.*)");

        private readonly Queue<Narration> narrationsToPlay = new Queue<Narration>();
        private Notification subtitleNotification;
        private Narration playingNow;
        /// <summary>
        /// True from StartPlaying until the dialogue is stopped; while playingNow is set and this
        /// is false, Update finishes the narration.
        /// </summary>
        private bool fmodPlaying;

        [SerializeField]
        [UsedImplicitly]
        public FMODUnity.EventReference narrationEventName;

        private FmodNarrationPlayer fmodPlayer;
        private FMOD.Studio.Bus soundsBus;

        public string SubtitlesForPlayingNow { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            fmodPlayer = new FmodNarrationPlayer(narrationEventName);
            soundsBus = FMODUnity.RuntimeManager.GetBus("bus:/Master/Sounds/Narration");
        }

        public Narration Play(NarrationDefinition narrationDefinition)
        {
            if (narrationDefinition == null)
            {
                return null;
            }

            if (narrationDefinition.PlayImmediately)
            {
                // Queued narrations are flagged as dequeued and dropped, and the current one is
                // stopped, so the new narration is next in line.
                narrationsToPlay.ForEach(narration => narration.Dequeued = true);
                narrationsToPlay.Clear();
                StopPlaying();
            }

            var narration = new Narration(narrationDefinition.VoiceoverId,
                                          narrationDefinition.Delay,
                                          narrationDefinition.TimeSpeedConstraint);
            narrationsToPlay.Enqueue(narration);
            return narration;
        }

        public void PlayIfSilence(NarrationDefinition narrationDefinition)
        {
            // Only the current narration is checked; queued ones do not block this call.
            if (playingNow != null)
            {
                return;
            }

            Play(narrationDefinition);
        }

        public void Stop(Narration narration)
        {
        }

        public bool IsPlaying(Narration narration)
        {
            return playingNow != null && playingNow == narration;
        }

        private void Update()
        {
            // A started narration stays current until fmodPlaying is cleared, and then finishes on
            // the next frame.
            if (playingNow != null)
            {
                if (!fmodPlaying)
                {
                    PlayingFinished();
                }

                return;
            }

            if (fmodPlaying)
            {
                return;
            }

            if (narrationsToPlay.Count == 0)
            {
                return;
            }

            // Queued narrations wait while the pause screen is shown; the null check lets the
            // queue advance when no game controllers exist.
            if (Context.Ctx.Deps.GameControllers != null && Context.Ctx.Deps.GameControllers.PauseController.IsShown())
            {
                return;
            }

            StartPlaying(narrationsToPlay.Dequeue());
        }

        private void StartPlaying(Narration narration)
        {
            // Already-finished narrations are dropped here, since they have just been dequeued.
            if (narration.Finished)
            {
                return;
            }

            if (narration.TimeSpeedConstraint.HasValue)
            {
                Deps.GameControllers.TimeController.TimeSpeedConstraint = narration.TimeSpeedConstraint;
            }

            Debug.Log("Playing narration: " + narration.Voiceover);

            Deps.EventManager.TriggerNarrationStarted(narration);
            fmodPlaying = true;
            playingNow = narration;
            // The delay is waited in a coroutine, so playingNow is set and the started event fires
            // before the sound begins.
            StartCoroutine(StartPlayingLate());
        }

        private IEnumerator StartPlayingLate()
        {
            if (playingNow.Delay > 0)
            {
                yield return new WaitForSeconds(playingNow.Delay);
            }

            fmodPlayer.PlayDialogue(playingNow.Voiceover);

            // Subtitles come from the tutorial table under subtitles_ plus the voiceover ID and
            // are passed to ShowSubtitles once filled.
            new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, SubtitlesKey + playingNow.Voiceover)
               .FillLocalizedStringOnce(ShowSubtitles);
        }

        private void ShowSubtitles(string subtitles)
        {
            var lines = subtitles.Split('\n')
                                 .Select(line => line.Trim())
                                 .Where(line => !string.IsNullOrWhiteSpace(line))
                                 .ToList();

            // Timed display is used only when every non-blank line matches; otherwise the raw text
            // is shown at once. With no non-blank lines, All is true and the coroutine sets
            // nothing.
            if (lines.All(line => SubtitlesTiming.IsMatch(line)))
            {
                StartCoroutine(DisplayMultipleSubtitles(lines));
            }
            else
            {
                SubtitlesForPlayingNow = subtitles;
            }
        }

        private IEnumerator DisplayMultipleSubtitles(List<string> lines)
        {
            // Offsets are absolute from the start, so lines at 1000 and 2500 wait 1.0 s and then
            // 1.5 s before each text replaces the last.
            int previousDelay = 0;

            foreach (string line in lines)
            {
                if (!Int32.TryParse(SubtitlesTiming.Match(line).Groups[1].ToString(), out int absoluteDelay))
                {
                    // A number too large for int stops the remaining lines.
                    break;
                }

                string subtitlesLineText = SubtitlesTiming.Match(line).Groups[2].ToString();

                int delay = absoluteDelay - previousDelay;
                yield return new WaitForSeconds(delay / 1000f);

                previousDelay = absoluteDelay;
                SubtitlesForPlayingNow = subtitlesLineText;
            }
        }

        public void StopPlaying()
        {
            fmodPlayer.StopDialogue();
            fmodPlaying = false;
            // Finishes at once instead of waiting for Update.
            PlayingFinished();
        }

        private IEnumerator DisplaySubtitle(int delaySeconds, string text)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        public void StopPlayingAsync(string key)
        {
            // Only the matching current voiceover is affected; Update completes it on the next
            // frame.
            if (playingNow != null && playingNow.Voiceover == key)
            {
                fmodPlaying = false;
            }
        }

        public Narration GetNarrationByUuid(string uuid)
        {
            if (playingNow != null && playingNow.Uuid == uuid)
            {
                return playingNow;
            }

            return narrationsToPlay.FirstOrDefault(narration => narration.Uuid == uuid);
        }

        private void PlayingFinished()
        {
            // Stopping all coroutines also cancels a pending StartPlayingLate and any timed
            // subtitles, even when nothing is playing.
            SuppressAllSubtitles();
            if (playingNow == null)
            {
                return;
            }

            Narration finishedNarration = playingNow;

            playingNow = null;
            SubtitlesForPlayingNow = null;
            finishedNarration.Finished = true;
            // The time limit is lifted only if this narration imposed one.
            if (finishedNarration.TimeSpeedConstraint.HasValue)
            {
                Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
            }

            Deps.EventManager.TriggerNarrationStopped(finishedNarration);
        }

        private void SuppressAllSubtitles()
        {
            subtitleNotification?.Dismiss();
            StopAllCoroutines();
        }

        public void Clear()
        {
            StopAllSounds();
            if (playingNow != null)
            {
                // StopPlaying raises the stopped event for the current narration before the queue
                // is emptied.
                StopPlaying();
            }

            subtitleNotification?.Dismiss();
            narrationsToPlay.Clear();
        }

        private void OnDestroy()
        {
            StopAllSounds();
        }

        public void StopAllSounds()
        {
            soundsBus.stopAllEvents(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        [Serializable]
        public class SavedNarrationController
        {
            private readonly List<Narration.SavedNarration> narrationsToPlay = new List<Narration.SavedNarration>();
            private ISet<string> enqueuedNarrationDefinitions;

            private SavedNarrationController()
            {
            }

            public SavedNarrationController(INarrationController controller)
            {
                // The cast requires the concrete NarrationController; other implementations throw
                // InvalidCastException.
                var narrationController = (NarrationController)controller;
                if (narrationController.playingNow != null)
                {
                    // The current narration is saved first, so after Load it replays ahead of the
                    // former queue.
                    narrationsToPlay.Add(new Narration.SavedNarration(narrationController.playingNow));
                }

                foreach (Narration narration in narrationController.narrationsToPlay)
                {
                    narrationsToPlay.Add(new Narration.SavedNarration(narration));
                }
            }

            public void Load(INarrationController controller)
            {
                var narrationController = (NarrationController)controller;

                // Loaded entries are appended behind anything already queued.
                narrationsToPlay.Select(savedNarration => savedNarration.Load())
                                .ForEach(narrationController.narrationsToPlay.Enqueue);
            }
        }
    }
}
