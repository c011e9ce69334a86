/*
 * Drives a row of up to 11 track buttons for one station and recomputes their state every frame
 * from callbacks given to Init. Button i stands for station track i+1, and buttons for tracks the
 * station lacks are hidden. The rest are enabled from trackInteractable and the Interactable flag,
 * with the matching Tooltip active only on disabled buttons. A highlighted interactable track
 * blinks through a Blinker added in Awake. A click maps the pressed button back to its track
 * number and passes it to trackClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Railroad;
using JetBrains.Annotations;
using UIElements;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    public class TrackSelector : MonoBehaviour
    {
        public Colors Colors;
        [HideInInspector] public List<MultiTargetButton> TrackButtons;

        private Tooltip[] disabledButtonsTooltips;
        private Blinker blinker;
        public Station Station { get; set; }
        private int blinkingButton = -1;

        public bool Interactable = true;
        
        void Awake()
        {
            blinker = gameObject.AddComponent<Blinker>();
            // Child order fixes the mapping from button index to track number. Update indexes both
            // this list and the tooltip array from 0 to 10, so each needs at least 11 entries
            // aligned by index.
            TrackButtons = GetComponentsInChildren<MultiTargetButton>().ToList();
            disabledButtonsTooltips = GetComponentsInChildren<Tooltip>();
        }

        void OnEnable()
        {
            Colors = MainControllerHolder.Current.GetColors();
        }
        
        void OnDisable()
        {
            EnsureNotBlinking();
        }

        /// <summary>
        /// These are invoked in Update without null checks once a station is set, so Init must run
        /// before that.
        /// </summary>
        private Func<Track, int, bool> trackInteractable;
        private Predicate<int> trackHighlighted;
        private Action<int> trackClicked;

        /// <summary>
        /// A callback returns if the track can be interactable and its station track number.
        /// </summary>
        public void Init(Func<Track, int, bool> trackInteractable, Predicate<int> trackHighlighted, Action<int> trackClicked)
        {
            this.trackInteractable = trackInteractable;
            this.trackHighlighted = trackHighlighted;
            this.trackClicked = trackClicked;
        }

        void Update()
        {
            var blinkingButtons = false;
            
            for (int i = 0; i < 11; ++i)
            {
                int stationTrack = i + 1;
                if (Station != null && Station.Tracks.ContainsKey(stationTrack))
                {
                    var stationTrackInstance = Station.Tracks[stationTrack];
                    
                    var canDisplayInteractable = trackInteractable.Invoke(stationTrackInstance, stationTrack);
                    TrackButtons[i].interactable = Interactable && canDisplayInteractable;
                    // The tooltip is active exactly when the button is not interactable.
                    disabledButtonsTooltips[i].enabled = !Interactable || !canDisplayInteractable;
                    
                    SetButtonVisibility(TrackButtons[i], true);

                    if (TrackButtons[i].interactable && trackHighlighted.Invoke(stationTrack))
                    {
                        blinkingButtons = true;
                        // The blinker is restarted only when the highlighted track changes, so the
                        // same track keeps blinking smoothly across frames.
                        if (blinkingButton != stationTrack)
                        {
                            EnsureNotBlinking();
                            
                            blinker.Colorable = new ColorableButton(TrackButtons[i], Colors);
                            blinker.EnsureBlinking();

                            blinkingButton = stationTrack;
                        }
                    }
                }
                else
                {
                    SetButtonVisibility(TrackButtons[i], false);
                }
            }

            // With no highlighted interactable button this frame, any running blink is stopped.
            if (!blinkingButtons)
            {
                EnsureNotBlinking();
            }
        }
        
        [UsedImplicitly]
        public void ChooseTrack(MultiTargetButton button)
        {
            // IndexOf plus one turns the button's position into its track number; a button not in
            // the list yields 0.
            int stationTrack = TrackButtons.IndexOf(button) + 1;
            trackClicked.Invoke(stationTrack);
        }

        private void SetButtonVisibility(Component button, bool visible)
        {
            if (button.gameObject.activeSelf == visible)
                return;
            
            button.gameObject.SetActive(visible);
        }

        public void EnsureNotBlinking()
        {
            // Guards calls made before Awake has added the Blinker.
            if (blinker == null)
                return;
            blinker.EnsureNotBlinking();
            blinkingButton = -1;
        }
    }
}
